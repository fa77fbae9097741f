// Stand-in for DOTween: float tweens and Transform.DOMove, linear, advanced by the frame loop of
// the engine stand-in.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<T>();
    public delegate void DOSetter<T>(T value);

    public enum Ease
    {
        Unset,
        Linear,
    }

    public class Tweener
    {
        internal float from, to, duration, elapsed;
        internal DOSetter<float> setter;
        internal Object target;
        internal bool killed;
        TweenCallback _onComplete, _onUpdate;

        public Tweener OnComplete(TweenCallback action)
        {
            _onComplete = action;
            return this;
        }

        public Tweener OnUpdate(TweenCallback action)
        {
            _onUpdate = action;
            return this;
        }

        /// <summary>
        /// The complete argument is ignored here: the tween is only marked killed, with no jump to
        /// its end value and no OnComplete call, whereas DOTween with complete true finishes the
        /// tween before killing it.
        /// </summary>
        public void Kill(bool complete = false)
        {
            if (killed)
            {
                return;
            }
            killed = true;
        }

        // A tween whose target object is destroyed ends without its callbacks.
        internal void Step(float deltaTime)
        {
            if (killed || (!(target is null) && !target))
            {
                killed = true;
                return;
            }
            elapsed += deltaTime;
            float t = duration <= 0 || elapsed >= duration ? 1 : elapsed / duration;
            setter(from + (to - from) * t);
            if (_onUpdate != null)
            {
                _onUpdate();
            }
            if (t >= 1)
            {
                killed = true;
                if (_onComplete != null)
                {
                    _onComplete();
                }
            }
        }
    }

    public static class DOTween
    {
        /// <summary>
        /// The tweens here are linear whatever this is set to; DOTween applies its default ease,
        /// OutQuad unless changed, to new tweens.
        /// </summary>
        public static Ease defaultEaseType = Ease.Linear;
        static readonly List<Tweener> _tweens = new List<Tweener>();
        static GameObject _host;

        class TweenRunner : MonoBehaviour
        {
            void Update()
            {
                foreach (Tweener tween in _tweens.ToArray())
                {
                    tween.Step(Time.deltaTime);
                }
                _tweens.RemoveAll(t => t.killed);
            }
        }

        public static void Init()
        {
            if (!_host)
            {
                _tweens.Clear();
                _host = new GameObject("[DOTween]");
                _host.AddComponent<TweenRunner>();
            }
        }

        internal static Tweener Add(Tweener tween)
        {
            Init();
            _tweens.Add(tween);
            return tween;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new Tweener { from = getter(), to = endValue, duration = duration, setter = setter });
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.position;
            return DOTween.Add(new Tweener { from = 0, to = 1, duration = duration, target = target, setter = t => target.position = start + (endValue - start) * t });
        }
    }
}
