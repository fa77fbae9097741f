// The host's stand-in for the physics engine's trigger contacts, checked once a frame: a swinging
// weapon that reaches another player, a kid or a giant reports it once a swing to the weapon's
// trigger; a body that touches food, and a flying brick or a kid that reaches a body, report it to
// the body's trigger, the brick and the kid once as they come in.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KBEngine;
using UnityEngine;

static class Physics
{
    static readonly Dictionary<PlayerController, HashSet<GameObject>> _swings = new Dictionary<PlayerController, HashSet<GameObject>>();
    static HashSet<(PlayerController, GameObject)> _contacts = new HashSet<(PlayerController, GameObject)>();
    // The flying bricks that PlayerController keeps to itself; the engine sees every collider.
    static readonly List<GameObject> _bricks = (List<GameObject>)typeof(PlayerController).GetField("_brickGos", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    public static void Step()
    {
        if (KBEngineApp.app == null)
        {
            return;
        }
        List<PlayerController> players = KBEngineApp.app.entities.Values.Select(e => e.renderObj as PlayerController).Where(c => c != null && c.TransForm).ToList();
        List<GameObject> bodies = players.Select(c => c._bodyRigidBody.gameObject)
            .Concat(PlayerController.KidGos).Concat(PlayerController.GiantGos).Where(go => go && go.activeInHierarchy).ToList();
        List<GameObject> comers = _bricks.Concat(PlayerController.KidGos).Where(go => go && go.activeInHierarchy).ToList();
        HashSet<(PlayerController, GameObject)> contacts = new HashSet<(PlayerController, GameObject)>();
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
                float reach = 1.5f * c._swordTransform.localScale.y;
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
            foreach (GameObject other in comers)
            {
                if (trigger != null && Near(other, c, 1f) && contacts.Add((c, other)) && !_contacts.Contains((c, other)))
                {
                    Touch(trigger.OnTriggerEnter2D, other.name, PlayerController.KidGos.Contains(other) ? Const.Kid : Const.Brick);
                }
            }
        }
        _contacts = contacts;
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
