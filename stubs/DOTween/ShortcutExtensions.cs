// Stand-in of the DOTween plug-in (DG.Tweening.ShortcutExtensions): not the real DOTween.
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Shake directions come from one fixed-seed generator shared by every shake, so each run
    /// repeats the same shakes, whereas DOTween's shakes vary between runs; the randomness argument
    /// is ignored.
    /// </summary>
    public static class ShortcutExtensions
    {
        static readonly System.Random shakeRandom = new System.Random(12345);

        public static Tweener DOColor(this Material target, Color endValue, string property, float duration)
        {
            Color start = endValue;
            return TweenManager.Create(target, duration,
                () => start = target.GetColor(property),
                e => target.SetColor(property, Color.LerpUnclamped(start, endValue, e)));
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            float start = endValue;
            return TweenManager.Create(target, duration,
                () => start = target.GetFloat(property),
                e => target.SetFloat(property, start + (endValue - start) * e));
        }

        // Shakes localPosition around where it was when the shake started and ends back there.
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            Vector3 start = Vector3.zero;
            int steps = Mathf.Max(2, (int)(vibrato * duration));
            Vector3[] offsets = new Vector3[steps + 1];
            for (int i = 1; i < steps; i++)
            {
                float s = fadeOut ? strength * (steps - i) / steps : strength;
                offsets[i] = RandomDirection() * s;
            }
            Tweener tw = TweenManager.Create(target, duration,
                () => start = target.localPosition,
                e =>
                {
                    float f = Mathf.Clamp01(e) * steps;
                    int i = Mathf.Min((int)f, steps - 1);
                    Vector3 p = start + Vector3.Lerp(offsets[i], offsets[i + 1], f - i);
                    if (snapping)
                        p = new Vector3(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y), Mathf.RoundToInt(p.z));
                    target.localPosition = p;
                });
            return tw;
        }

        /// <summary>
        /// withCallbacks is ignored, as these tweens carry no callbacks; in DOTween it decides
        /// whether OnComplete callbacks fire.
        /// </summary>
        public static int DOComplete(this Component target, bool withCallbacks = false)
        {
            return TweenManager.Complete(target);
        }

        static Vector3 RandomDirection()
        {
            double z = shakeRandom.NextDouble() * 2.0 - 1.0;
            double a = shakeRandom.NextDouble() * 2.0 * System.Math.PI;
            double r = System.Math.Sqrt(1.0 - z * z);
            return new Vector3((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)), (float)z);
        }
    }
}
