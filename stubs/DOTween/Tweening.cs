// Replacement for DOTween (DG.Tweening): tweens really move transforms over their time on the engine's clock,
// sequences run intervals, tweens and callbacks in order. Only the members the game's scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG { }

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration;
        float elapsed;
        bool started;
        internal bool isActive = true;
        internal TweenCallback onStart, onComplete;

        /// <summary>Brings the tween to t seconds into it.</summary>
        internal abstract void Seek(float t);

        internal void Advance(float dt)
        {
            Begin();
            elapsed = Math.Min(elapsed + dt, duration);
            Seek(elapsed);
            if (elapsed >= duration) { Finish(); }
        }

        internal void Complete()
        {
            if (!isActive) { return; }
            Begin();
            elapsed = duration;
            Seek(duration);
            Finish();
        }

        internal void DoKill(bool complete)
        {
            if (complete) { Complete(); }
            isActive = false;
            DOTween.Active.Remove(this);
        }

        void Begin()
        {
            if (!started) { started = true; onStart?.Invoke(); }
        }

        void Finish()
        {
            if (!isActive) { return; }
            isActive = false;
            DOTween.Active.Remove(this);
            onComplete?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        readonly Transform target;
        readonly bool isY, isLocal;
        readonly float to;
        float from;
        bool hasFrom;

        internal Tweener(Transform target, bool isY, bool isLocal, float to, float duration)
        {
            this.target = target;
            this.isY = isY;
            this.isLocal = isLocal;
            this.to = to;
            this.duration = duration;
            DOTween.Active.Add(this);
        }

        internal override void Seek(float t)
        {
            if (target == null) { return; }
            Vector3 p = isLocal ? target.localPosition : target.position;
            if (!hasFrom) { from = isY ? p.y : p.x; hasFrom = true; }
            float v = duration <= 0 ? to : from + (to - from) * Math.Min(t / duration, 1);
            if (isY) { p.y = v; } else { p.x = v; }
            if (isLocal) { target.localPosition = p; } else { target.position = p; }
        }
    }

    public class Sequence : Tween
    {
        class Step { public float at; public Tween tween; public TweenCallback call; public bool done; }
        readonly List<Step> steps = new List<Step>();

        internal Sequence() { DOTween.Active.Add(this); }

        internal override void Seek(float t)
        {
            foreach (Step s in steps.ToArray())
            {
                if (s.done || t < s.at) { continue; }
                if (s.call != null) { s.done = true; s.call(); continue; }
                float local = Math.Min(t - s.at, s.tween.duration);
                s.tween.Seek(local);
                s.done = local >= s.tween.duration;
            }
        }

        public Sequence AppendInterval(float interval) { duration += interval; return this; }

        public Sequence Append(Tween t)
        {
            DOTween.Active.Remove(t);
            steps.Add(new Step { at = duration, tween = t });
            duration += t.duration;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) { steps.Add(new Step { at = duration, call = callback }); return this; }
        public Sequence OnStart(TweenCallback action) { onStart = action; return this; }
        public Sequence OnComplete(TweenCallback action) { onComplete = action; return this; }
        public Sequence Play() { return this; }
        /// <summary>
        /// Does nothing here, whereas DOTween's PlayForward plays the tween forward. In this stub
        /// every live sequence already advances each frame.
        /// </summary>
        public void PlayForward() { }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new List<Tween>();

        /// <summary>
        /// Tweens advance in LateUpdate here, whereas DOTween updates them in Update by default.
        /// </summary>
        static DOTween() { PlayerLoop.LateUpdate += Update; }

        static void Update()
        {
            foreach (Tween t in Active.ToArray())
            {
                if (t.isActive) { t.Advance(Time.deltaTime); }
            }
        }

        /// <summary>
        /// Empty here, unlike DOTween's Init, which sets up its engine. The static constructor
        /// hooks this stub into the frame loop instead.
        /// </summary>
        public static void Init() { }
        public static Sequence Sequence() { return new Sequence(); }

        public static void KillAll(bool complete = false)
        {
            foreach (Tween t in Active.ToArray()) { t.DoKill(complete); }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveX(this Transform target, float endValue, float duration) { return new Tweener(target, false, false, endValue, duration); }
        public static Tweener DOMoveY(this Transform target, float endValue, float duration) { return new Tweener(target, true, false, endValue, duration); }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration) { return new Tweener(target, false, true, endValue, duration); }
    }

    public static class TweenExtensions
    {
        /// <summary>Kills the tween, completing it first when asked; nothing happens on a null tween.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t != null) { t.DoKill(complete); }
        }
    }
}
