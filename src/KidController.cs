/*
 * Drives one kid sprite that walks toward a player, with a floating name bar and speech bubble.
 * Each frame, Update applies any pending reset from the Kid data: it tweens to the reset point and
 * then lets ProcessMove walk toward Target. Only the client whose player id matches Kid.ControllID
 * searches for the nearest player, every five seconds, and it sends that choice through
 * Player.Mine.SetTarget instead of moving. LateUpdate keeps the name bar placed over the sprite.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;

public class KidController : MonoBehaviour {
    private float _speed = 3.3f;
    public Vector2 Direction { get; private set; }
    public float Speed {
        get {
            return _speed;
        }
        set {
            _speed = value;
        }
    }
    public Transform TransForm { get; set; }
    public Transform Target { get; set; }
    private float _searchTargeInteval = 5;
    public Animator MyAnimator { get; private set; }
    private Kid Kid { get; set; }
    GComponent _nameBar;
    GGroup _wordGrp;

    internal static void Create(Kid kid,Vector2 startPos) {
        var obj = Instantiate(Resources.Load<GameObject>("Prefab/kid"));
        obj.name = kid.id + "";
        var controller = obj.AddComponent<KidController>();
        controller.TransForm = obj.transform;
        controller.TransForm.position = startPos;
        controller.MyAnimator = obj.GetComponent<Animator>();
        kid.renderObj = controller;
        controller.Kid = kid;
        controller._nameBar = UIPackage.CreateObject(Const.MainPackageName, "name").asCom;
        controller._nameBar.SetPivot(0.5f,0.5f,true);        
        controller._wordGrp = controller._nameBar.GetChild("groWord").asGroup;
        controller._wordGrp.visible = false;
                
        GRoot.inst.AddChild(controller._nameBar);
        PlayerController.KidGos.Add(obj);
    }

    /// <summary>
    /// 处理移动逻辑
    /// </summary>
    public void ProcessMove() {
        if (Target == null) {
            Direction = Vector2.zero;
            return;
        }
        // While following the local player, the kid shows the bubble and plays a sound. It then
        // waits Random.Range(3, 7) seconds, an integer from 3 to 6, before speaking again. The
        // timer hides the bubble after one second unless the object is gone.
        if(_isTargeMe && Time.time > _speechTime)
        {
            _speechTime = UnityEngine.Random.Range(3, 7) + Time.time;
            _nameBar.GetChild("word").text = "爹";
            _wordGrp.visible = true;
            GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/kid"));
            Timers.inst.Add(1, 1, o=> { if (TransForm) { _wordGrp.visible = false; } });
        }
        // Direction is recomputed at most once per second, so between updates the kid keeps its
        // old heading while the target moves. The sign of x flips the sprite.
        if (Time.time > _nextChangeDirectionTime) {
            Direction = (Target.position - TransForm.position).normalized;
            //修正下一次改变方向的时间
            _nextChangeDirectionTime = Time.time + 1;            
            if (Direction.x > 0) {
                TransForm.localScale = Vector3.one;
            } else if (Direction.x < 0) {
                TransForm.localScale = new Vector3(-1, 1, 1);
            }
        }
        // At Speed 3.3 and a 0.02 s frame, the kid moves 0.066 units.
        float distance = Speed * Time.deltaTime;
        Vector3 offset = Direction * distance;
        TransForm.position += offset;
    }

    bool _canMove;
    private bool _isTargeMe;
    float _nextChangeDirectionTime = 0;
    float _nextSearchTargetTime = 0;
    float _speechTime = 0;
    /// <summary>
    /// Runs when the reset tween finishes; until then ProcessMove is skipped.
    /// </summary>
    private void TweenMoveComplete() { _canMove = true; }
    void Update() {
        // A pending reset stops walking and faces the reset point. It resolves TargetID to that
        // player's transform, or null if the player is absent or not rendered, and tweens there in
        // 0.5 s before walking resumes.
        if (Kid.ResetTarget) {
            _canMove = false;
            if (Kid.ResetPosX > TransForm.position.x) {
                TransForm.localScale = Vector3.one;
            } else {
                TransForm.localScale = new Vector3(-1, 1, 1);
            }
            Target = null;
            for (int i = 0; i < Player.Players.Count; i++) {
                if (Player.Players[i].id == Kid.TargetID) {
                    if (Player.Players[i].renderObj != null) {
                        Target = (Player.Players[i].renderObj as PlayerController).TransForm;
                    }
                    break;
                }
            }
            TransForm.DOMove(new Vector3(Kid.ResetPosX, Kid.ResetPosY,0), 0.5f).OnComplete(TweenMoveComplete);
            Kid.ResetTarget = false;
        }
        if (_canMove) {
            ProcessMove();
        }
        if (Kid.ControllID == Player.Mine.id) {
            if (Time.time > _nextSearchTargetTime) {
                SearchAndResetTarget();
                _nextSearchTargetTime = Time.time + _searchTargeInteval;
            }
        }
    }

    /// <summary>
    /// Picks the nearest rendered player by squared distance, which orders players the same as real
    /// distance. _isTargeMe is set before the unchanged-target return, so it stays current either
    /// way.
    /// </summary>
    private void SearchAndResetTarget(bool forceSend = false) {
        float minDistance = float.MaxValue;
        Player target = null;
        _isTargeMe = false;
        for (int i = 0; i < Player.Players.Count; i++) {
            if (Player.Players[i].renderObj == null) { continue; }
            float sqr = Vector3.SqrMagnitude((Player.Players[i].renderObj as PlayerController).TransForm.position - TransForm.position);
            if (sqr < minDistance) {
                minDistance = sqr;
                target = Player.Players[i];
            }
        }
        if (target != null) {
            if(target == Player.Mine)
            {
                _isTargeMe = true;
            }
            Transform nextTarget = (target.renderObj as PlayerController).TransForm;
            if (Target == nextTarget && !forceSend) {
                return;
            }
            // The new point lies Speed * 0.5 units toward the target and is sent in hundredths as
            // short. From (0,0) toward (10,0) with Speed 3.3 it is (1.65,0), sent as 165 and 0.
            // Walking stays off until Update applies a reset.
            _canMove = false;
            var vec = TransForm.position + Speed * 0.5f * (nextTarget.position - TransForm.position).normalized;
            Player.Mine.SetTarget(Kid, (short)(vec.x * 100), (short)(vec.y * 100), target.id);
        }
    }

    private void OnDestroy() {
        // The bar lives under GRoot, not under this GameObject, so it is disposed here.
        if (_nameBar != null) {
            _nameBar.Dispose();
        }
    }

    internal void ResetPostion(Vector2 resetPos) {        
       this.TransForm.position = resetPos;
    }

    private void LateUpdate()
    {        
        RefreshName();
    }
    private void RefreshName()
    {
        if (!_wordGrp.visible || !PlayerController._camera)
        {
            return;
        }
        Vector3 pos = this.TransForm.position;
        pos = PlayerController._camera.WorldToScreenPoint(pos);
        if (pos.x < 0 || pos.x > Screen.width || pos.y < 0 || pos.y > Screen.height)
        {
            _nameBar.visible = false;
            return;
        }
        // Unity screen y grows upward and FairyGUI's grows downward, so y is flipped before
        // GlobalToLocal. The -50 raises the bar above the sprite.
        pos.y = Screen.height - pos.y;

        _nameBar.xy = GRoot.inst.GlobalToLocal(pos) + new Vector2(0, -50);        
        _nameBar.visible = true;
    }
}
