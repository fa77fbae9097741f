using UnityEngine;

/// <summary>
/// The weapon's trigger: while its player swings, it reports what the weapon hits, as BodyTrigger
/// reports the body's, for the players that this client controls.
/// </summary>
public class WeaponTrigger : MonoBehaviour
{
    public PlayerController PlayerController { get; set; }

    public void OnTriggerEnter2D(Collider2D collision)
    {
        Player player = PlayerController.Player;
        if (!PlayerController.IsAttacking || (!player.isPlayer() && player.ControllID != Player.Mine.id))
        {
            return;
        }
        // The collider's object name holds the id of what it belongs to; a flying brick's, its
        // thrower's.
        int id = int.Parse(collision.gameObject.name);
        if (collision.tag.Equals(Const.Enemy))
        {
            if (id != player.id)
            {
                Player.Mine.SendFightCmd(FightCmd.HitSomeOne, player, id, 0);
            }
        }
        else if (collision.tag.Equals(Const.Kid))
        {
            Player.Mine.SendFightCmd(FightCmd.HitKid, player, id, 0);
        }
        else if (collision.tag.Equals(Const.Giant))
        {
            Player.Mine.SendFightCmd(FightCmd.HitGiant, player, id, 0);
        }
        else if (collision.tag.Equals(Const.Brick) && id != player.id)
        {
            Player.Mine.SendFightCmd(FightCmd.HitBrick, player, id, 0);
        }
    }
}
