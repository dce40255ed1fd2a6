/*
 * Small replacement for DOTween (DG.Tweening), written from its callers here: the shortcut tweens
 * that the games start, their chained settings, and the eases that they name. Tweens advance each
 * frame of the engine stand-in's loop by Time.deltaTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Only five eases exist here; DOTween's Ease has many more, such as the Sine, Cubic, Elastic
    /// and Bounce forms.
    /// </summary>
    public enum Ease { OutQuad, Linear, OutBack, OutExpo, InOutExpo }

    public delegate void TweenCallback();

    public class Tweener
    {
        static readonly List<Tweener> _running = new List<Tweener>();
        static Runner _runner;

        readonly UnityEngine.Object _target;
        readonly Func<Vector4> _get;
        readonly Action<Vector4> _set;
        readonly Vector4 _end;
        readonly int _axes;
        readonly float _duration;
        Vector4 _start;
        bool _hasStart;
        float _delay, _elapsed;
        Ease _ease = Ease.OutQuad;
        TweenCallback _onComplete;

        internal Tweener(UnityEngine.Object target, Func<Vector4> get, Action<Vector4> set, Vector4 end, int axes, float duration)
        {
            _target = target;
            _get = get;
            _set = set;
            _end = end;
            _axes = axes;
            _duration = duration;
            if (_runner == null) _runner = new GameObject("[DOTween]").AddComponent<Runner>();
            _running.Add(this);
        }

        public Tweener SetEase(Ease ease) { _ease = ease; return this; }
        public Tweener SetDelay(float delay) { _delay = delay; return this; }
        public Tweener OnComplete(TweenCallback action) { _onComplete = action; return this; }

        /// <summary>The tweened axes start from the value, set at once, and animate to the end value.</summary>
        public Tweener From(float value)
        {
            _start = new Vector4(value, value, value, value);
            _hasStart = true;
            Apply(0);
            return this;
        }

        void Apply(float eased)
        {
            var v = _get();
            for (int i = 0; i < 4; i++)
            {
                if ((_axes & (1 << i)) != 0) v[i] = _start[i] + (_end[i] - _start[i]) * eased;
            }
            _set(v);
        }

        /// <summary>Advances the tween; false once it is done or its target is gone.</summary>
        bool Advance(float dt)
        {
            if (_target == null) return false;
            _elapsed += dt;
            if (_elapsed < _delay) return true;
            if (!_hasStart) { _start = _get(); _hasStart = true; }
            float t = _duration <= 0 ? 1 : Math.Min(1, (_elapsed - _delay) / _duration);
            Apply(t >= 1 ? 1 : Evaluate(_ease, t));
            if (t < 1) return true;
            _onComplete?.Invoke();
            return false;
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutBack: const float s = 1.70158f; t -= 1; return t * t * ((s + 1) * t + s) + 1;
                case Ease.OutExpo: return 1 - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2 : (2 - (float)Math.Pow(2, -20 * t + 10)) / 2;
                default: return 1 - (1 - t) * (1 - t);
            }
        }

        /// <summary>Hidden behaviour that drives every running tween once a frame.</summary>
        class Runner : MonoBehaviour
        {
            private void Update()
            {
                foreach (var tween in _running.ToList())
                {
                    if (!tween.Advance(Time.deltaTime)) _running.Remove(tween);
                }
            }
        }
    }

    public static class ShortcutExtensions
    {
        const int X = 1, Y = 2, XYZ = 7, Alpha = 8;

        public static Tweener DOMove(this Transform t, Vector3 end, float duration) =>
            new Tweener(t, () => t.position, v => t.position = v, end, XYZ, duration);

        public static Tweener DOMoveX(this Transform t, float end, float duration) =>
            new Tweener(t, () => t.position, v => t.position = v, new Vector3(end, 0, 0), X, duration);

        public static Tweener DOMoveY(this Transform t, float end, float duration) =>
            new Tweener(t, () => t.position, v => t.position = v, new Vector3(0, end, 0), Y, duration);

        public static Tweener DOLocalMove(this Transform t, Vector3 end, float duration) =>
            new Tweener(t, () => t.localPosition, v => t.localPosition = v, end, XYZ, duration);

        public static Tweener DOScale(this Transform t, float end, float duration) =>
            new Tweener(t, () => t.localScale, v => t.localScale = v, new Vector3(end, end, end), XYZ, duration);

        public static Tweener DOFade(this SpriteRenderer r, float end, float duration) =>
            new Tweener(r, () => r.color, c => r.color = c, new Color(0, 0, 0, end), Alpha, duration);
    }
}
