// The host's stand-in for the physics engine's trigger contacts, checked once a frame: a swinging
// weapon that reaches another player, a kid or a giant reports it once a swing to the weapon's
// trigger, and a body that touches food reports it to the body's trigger.
using System.Collections.Generic;
using System.Linq;
using KBEngine;
using UnityEngine;

static class Physics
{
    static readonly Dictionary<PlayerController, HashSet<GameObject>> _swings = new Dictionary<PlayerController, HashSet<GameObject>>();

    public static void Step()
    {
        if (KBEngineApp.app == null)
        {
            return;
        }
        List<PlayerController> players = KBEngineApp.app.entities.Values.Select(e => e.renderObj as PlayerController).Where(c => c != null && c.TransForm).ToList();
        List<GameObject> bodies = players.Select(c => c._bodyRigidBody.gameObject)
            .Concat(PlayerController.KidGos).Concat(PlayerController.GiantGos).Where(go => go && go.activeInHierarchy).ToList();
        foreach (PlayerController c in players)
        {
            if (!c.IsAttacking)
            {
                _swings.Remove(c);
            }
            WeaponTrigger weapon = c.gameObject.GetComponentsInChildren<WeaponTrigger>().FirstOrDefault();
            if (c.IsAttacking && weapon != null)
            {
                HashSet<GameObject> hit = _swings.TryGetValue(c, out hit) ? hit : _swings[c] = new HashSet<GameObject>();
                float reach = 1.5f * Mathf.Min(c.Player.KillCount * 0.15f + 1.5f, 4);
                foreach (GameObject body in bodies.Where(b => b != c._bodyRigidBody.gameObject))
                {
                    if (Near(body, c, reach) && hit.Add(body))
                    {
                        string tag = PlayerController.KidGos.Contains(body) ? Const.Kid : PlayerController.GiantGos.Contains(body) ? Const.Giant : Const.Enemy;
                        Touch(weapon.OnTriggerEnter2D, body.name, tag);
                    }
                }
            }
            BodyTrigger trigger = c.gameObject.GetComponentsInChildren<BodyTrigger>().FirstOrDefault();
            foreach (GameObject food in PlayerController.FoodGos.ToList())
            {
                if (trigger != null && food && Near(food, c, 0.5f))
                {
                    Touch(trigger.OnTriggerEnter2D, food.name, Const.Food);
                }
            }
        }
    }

    static bool Near(GameObject go, PlayerController c, float distance)
    {
        return ((Vector2)(go.transform.position - c.TransForm.position)).magnitude < distance;
    }

    static void Touch(System.Action<Collider2D> trigger, string name, string tag)
    {
        GameObject go = new GameObject(name) { tag = tag };
        trigger(go.AddComponent<BoxCollider2D>());
        Object.Destroy(go);
    }
}
