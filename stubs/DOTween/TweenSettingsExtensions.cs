// Stand-in of the DOTween plug-in (DG.Tweening.TweenSettingsExtensions): not the real DOTween.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && !t.started)
                t.delay = delay;
            return t;
        }

        // The curve is evaluated on normalized time (0..1) and gives the eased fraction.
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            if (t != null)
                t.easeCurve = animCurve;
            return t;
        }
    }
}
