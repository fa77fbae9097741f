/*
 * Handles 2D trigger hits on a player's body according to the collider's tag. Brick and kid hits
 * are reported through Player.Mine.SendFightCmd, with the other object's id parsed from its
 * GameObject name. Food adds to the player's Energy and removes the matching object from
 * PlayerController.FoodGos.
 */
using UnityEngine;

public class BodyTrigger : MonoBehaviour {
	public PlayerController PlayerController { get; set; }

	//tag ==> kid
	public void OnTriggerEnter2D(Collider2D collision){
		
		if(collision.tag.Equals(Const.Brick)){
			//非独身自己进行判断
			if(!PlayerController.Player.isPlayer() && PlayerController.Player.ControllID != Player.Mine.id && !PlayerController._brick.activeSelf){
				return;
			}
			// Collider names must be integer ids, or int.Parse throws.
			int id = int.Parse(collision.gameObject.name);
			//不包括自己
			if(id == PlayerController.Player.id){	
				return;
			}
			Player.Mine.SendFightCmd(FightCmd.BeHitByBrick,PlayerController.Player,id,0);
			return;
		}
		else if(collision.tag.Equals(Const.Kid)){
			if(!PlayerController.Player.isPlayer() && PlayerController.Player.ControllID != Player.Mine.id){
				return;
			}
			int id = int.Parse(collision.gameObject.name);
			Player.Mine.SendFightCmd(FightCmd.BeHitByKid,PlayerController.Player,id,0);
			return;
		}
		else if(collision.tag.Equals(Const.Food)){
			//吃食物
			byte oldValue = PlayerController.Player.Energy;
			// Energy is capped at 15: 14 becomes 15, and 15 stays 15.
			if(oldValue < 15){
				PlayerController.Player.Energy = (byte)(oldValue + 1);
			}

			//食物销毁
			GameObject targetGo = null;
			string strName = collision.gameObject.name;
			// Searches by name because the collider's object may not be the list entry itself.
			for(int i = 0;i < PlayerController.FoodGos.Count;i++){
				if(PlayerController.FoodGos[i].name == strName){
					targetGo = PlayerController.FoodGos[i];
					break;
				}
			}

			if(targetGo != null){
				PlayerController.FoodGos.Remove(targetGo);
				GameObject.Destroy(targetGo);
			}

		}

	}


}
