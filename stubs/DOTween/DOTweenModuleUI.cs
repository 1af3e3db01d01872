// Stand-in of the DOTween plug-in (DG.Tweening.DOTweenModuleUI): not the real DOTween.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float start = endValue;
            return TweenManager.Create(target, duration,
                () => start = target.alpha,
                e => target.alpha = start + (endValue - start) * e);
        }

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return FadeGraphic(target, endValue, duration);
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return FadeGraphic(target, endValue, duration);
        }

        static Tweener FadeGraphic(Graphic target, float endValue, float duration)
        {
            float start = endValue;
            return TweenManager.Create(target, duration,
                () => start = target.color.a,
                e =>
                {
                    Color c = target.color;
                    c.a = start + (endValue - start) * e;
                    target.color = c;
                });
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            float start = endValue;
            return TweenManager.Create(target, duration,
                () => start = target.anchoredPosition.y,
                e =>
                {
                    float y = start + (endValue - start) * e;
                    if (snapping)
                        y = Mathf.RoundToInt(y);
                    Vector2 p = target.anchoredPosition;
                    target.anchoredPosition = new Vector2(p.x, y);
                });
        }
    }
}
