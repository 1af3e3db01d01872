// Stand-in of the DOTween plug-in (DG.Tweening.Tween, Tweener and the update loop): not the real DOTween.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween here plays once from the hidden runner's Update, without the loops, callbacks, pause
    /// or kill that DOTween offers; an ease curve replaces the default OutQuad, and a tween whose
    /// target is destroyed is dropped without being completed.
    /// </summary>
    public class Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal bool started;
        internal bool finished;
        internal AnimationCurve easeCurve;
        internal Action startup;
        internal Action<float> apply;

        internal Tween()
        {
        }

        internal float Ease(float t)
        {
            if (easeCurve != null)
                return easeCurve.Evaluate(t);
            // DOTween's default ease, OutQuad.
            return -t * (t - 2f);
        }

        void Start()
        {
            started = true;
            if (startup != null)
                startup();
        }

        // Returns true once the tween has reached its end.
        internal bool Advance(float deltaTime)
        {
            if (finished)
                return true;
            if (!started)
            {
                delay -= deltaTime;
                if (delay > 0f)
                    return false;
                deltaTime = -delay;
                delay = 0f;
                Start();
            }
            elapsed += deltaTime;
            if (elapsed >= duration)
            {
                Complete();
                return true;
            }
            apply(Ease(elapsed / duration));
            return false;
        }

        internal void Complete()
        {
            if (finished)
                return;
            if (!started)
                Start();
            elapsed = duration;
            apply(Ease(1f));
            finished = true;
        }
    }

    public class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Core.DOTweenComponent runner;

        internal static Tweener Create(UnityEngine.Object target, float duration, Action startup, Action<float> apply)
        {
            EnsureRunner();
            Tweener t = new Tweener();
            t.target = target;
            t.duration = duration;
            t.startup = startup;
            t.apply = apply;
            tweens.Add(t);
            return t;
        }

        static void EnsureRunner()
        {
            if (runner != null)
                return;
            // A destroyed runner (e.g. after EngineLoop.Reset) leaves its tweens behind: drop them.
            tweens.Clear();
            GameObject go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<Core.DOTweenComponent>();
        }

        static bool TargetGone(Tween t)
        {
            return t.target == null;
        }

        internal static void Update(float deltaTime)
        {
            for (int i = 0; i < tweens.Count; i++)
            {
                Tween t = tweens[i];
                if (t.finished || TargetGone(t))
                    continue;
                t.Advance(deltaTime);
            }
            tweens.RemoveAll(t => t.finished || TargetGone(t));
        }

        internal static int Complete(UnityEngine.Object target)
        {
            int count = 0;
            for (int i = 0; i < tweens.Count; i++)
            {
                Tween t = tweens[i];
                if (t.finished || !ReferenceEquals(t.target, target) || TargetGone(t))
                    continue;
                t.Complete();
                count++;
            }
            tweens.RemoveAll(t => t.finished);
            return count;
        }
    }
}

namespace DG.Tweening.Core
{
    // Hidden component that drives every live tween from the engine's player loop.
    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            TweenManager.Update(Time.deltaTime);
        }
    }
}
