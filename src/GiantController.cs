/*
 * Drives a giant's on-screen movement and speech bubble. Create builds the prefab and a FairyGUI
 * name bar, then links the controller to its Giant data. Each frame, Update tweens to any target
 * pushed through Giant.ResetTarget and walks along Direction once that tween ends. When this
 * client controls the giant, it picks a random heading every six seconds and sends the clamped
 * target via Player.Mine.SetTarget. BeHit flips and speeds the giant up briefly, and LateUpdate
 * keeps the bubble above it.
 */
using UnityEngine;
using DG.Tweening;
using FairyGUI;
using System;

public class GiantController : MonoBehaviour {
	public Vector2 Direction { get; private set; } //面向
	public float Speed { get; private set;}
	public Transform TransForm { get; set;}
	private Giant Giant { get; set;}
	public Animator MyAnimator { get; private set; }

	float _normalSpeed = 3.3f;
	float _fastSpeed = 7.0f;
	private float _searchTargeInteval = 6.0f;

	private GComponent _nameBar;
	private GGroup _wordGrp;

	private Vector2 _predictPos; //逻辑服预测的位置
	private bool _canMove;

	private float _nextSearchTargetTime;

	/// <summary>
	/// _canMove stays false after creation, so the giant stands still until its first ResetTarget
	/// tween completes. The word group starts hidden, so RefreshName does nothing until BeHit shows
	/// it.
	/// </summary>
	internal static void Create(Giant giant,Vector2 startPos){
		GameObject go = GameObject.Instantiate(Resources.Load<GameObject>("Prefab/gaint"));
		go.name = giant.id.ToString();
		GiantController controller = go.AddComponent<GiantController>();
		controller.TransForm = go.transform;
		controller.ResetPostion(startPos);

		controller.MyAnimator = go.GetComponent<Animator>();
		controller.MyAnimator.SetBool(Const.RunValue,false);
		controller.Giant = giant;

		controller.Speed = controller._normalSpeed;

		controller._nameBar = UIPackage.CreateObject(Const.MainPackageName,"name").asCom;
		controller._nameBar.SetPivot(0.5f,0.5f,true);

		controller._wordGrp = controller._nameBar.GetChild("groWord").asGroup;
		controller._wordGrp.visible = false;

		GRoot.inst.AddChild(controller._nameBar);
		giant.renderObj = controller;

		//站立，运动，
		PlayerController.GiantGos.Add(go);
	}

	//重置位置
	internal void ResetPostion(Vector2 resetPos){
		_predictPos = resetPos;
		transform.position = resetPos;
	}

	public void BeHit(PlayerController playerController){
		if(playerController.Player.isPlayer())	{
			_nameBar.GetChild("word").text = "哇哇哇，俺又被绿了";
			_wordGrp.visible = true;

			GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/gaint"));
			Timers.inst.Add(2,1,(object o)=>{
				if(TransForm){
					_wordGrp.visible = false;
				}

			});
		}

		MyAnimator.SetBool(Const.RunValue,true);
		// Reverses heading and runs at 7.0 for 1.5 seconds; the timer checks MyAnimator so it
		// skips a destroyed giant.
		Direction = - Direction;
		Speed = _fastSpeed;
		//延时
		Timers.inst.Add(1.5f,1,(object o)=>{
			if(MyAnimator){
				Speed = _normalSpeed;
				MyAnimator.SetBool(Const.RunValue,false);
			}

		});

		SetFaceDirection(Direction.x);
	}

	private void SetFaceDirection(float x){
		//以左边为方向
		if(x > 0){
			TransForm.localScale = Vector3.one;
		}
		else{
			TransForm.localScale = new Vector3(-1,1,1);
		}
	}

	public void ProcessMove(){
		//向当前方向
		float distance = Speed * Time.deltaTime;
		Vector3 offset = Direction * distance;
		bool touchBounce = false;
		Vector3 targetPos = TransForm.position + offset;
		// When touchBounce comes back true, the point was held to the area and the giant turns
		// around.
		targetPos = PlayerController.ClampInArea(targetPos,ref touchBounce);
		//限定区域
		TransForm.position = targetPos;
		if(touchBounce){
			//修改方向，
			Direction = - Direction;
			SetFaceDirection(Direction.x);
		}
	}

	private void TweenMoveComplete(){
		_canMove = true;
	}

	private void Update () {

		// Movement halts until the 0.5 second DOMove ends and TweenMoveComplete sets _canMove
		// again; the flag is cleared so each target starts one tween.
		if(Giant.ResetTarget){
			_canMove = false;
			if(Giant.ResetPosX > TransForm.position.x){
				TransForm.localScale = Vector3.one;
			}
			else{
				TransForm.localScale = new Vector3(-1,1,1);
			}
			//计算方向
			Direction = new Vector2(Mathf.Cos(Giant.Angle),Mathf.Sin(Giant.Angle));

			TransForm.DOMove(new Vector3(Giant.ResetPosX,Giant.ResetPosY,0),0.5f).OnComplete(TweenMoveComplete);
			Giant.ResetTarget = false;
		}

		if(_canMove){
			ProcessMove();
		}

		// Only runs when Giant.ControllID matches the local player's id.
		if(Giant.ControllID == Player.Mine.id && Time.time > _nextSearchTargetTime){
			_nextSearchTargetTime = Time.time + _searchTargeInteval;
			//目标,自己控制
			_canMove = false;
			float angle = UnityEngine.Random.Range(0,2 * Mathf.PI);
			Direction = new Vector2(Mathf.Cos(angle),Mathf.Sin(angle));
			// The target lies Speed × 0.5 along the heading: at 3.3 that is 1.65 units.
			Vector3 targetPos = TransForm.position + (Vector3)(Direction * Speed * 0.5f);
			bool bounce = false;
			targetPos = PlayerController.ClampInArea(targetPos,ref bounce);

			// Position is sent as shorts scaled by 100 and angle as an int scaled by 100000, so x
			// 1.234 becomes 123 and angle 3.14159 becomes 314159.
			Player.Mine.SetTarget(Giant,(short)(targetPos.x * 100),(short)(targetPos.y * 100),(int)(angle * 100000));

		}

	}

	private void OnDestroy(){
		if(_nameBar!=null){
			_nameBar.Dispose();
		}
	}

	//名字位置
	private void LateUpdate(){
		RefreshName();
	}

	private void RefreshName(){
		if(!_wordGrp.visible || PlayerController._camera == null){
			return;
		}

		Vector3 anchor = TransForm.position;

		anchor = PlayerController._camera.WorldToScreenPoint(anchor);
		//不在摄像机范围内
		if(anchor.x < 0 || anchor.x > Screen.width || anchor.y < 0 || anchor.y > Screen.height){
			_nameBar.visible = false;
			return;
		}


		// Unity screen y grows upward while FairyGUI's grows downward, so y is flipped before the
		// bar is placed 150 above.
		anchor.y = Screen.height - anchor.y;
		_nameBar.xy = GRoot.inst.GlobalToLocal(anchor) + new Vector2(0,-150);

		_nameBar.visible = true;
	}
}
