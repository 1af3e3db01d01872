// Stand-in of the DOTween Pro path component (DG.Tweening.DOTweenPath): not the real DOTween.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    // Moves its transform from where it is when the tween starts through wps (straight segments,
    // constant speed) over duration. Plays once.
    public class DOTweenPath : MonoBehaviour
    {
        public float delay;
        public float duration = 1;
        public bool relative;
        public bool isLocal;
        public List<Vector3> wps = new List<Vector3>();

        Tweener tween;

        public void DOPlay()
        {
            Transform target = transform;
            // A copy made by Instantiate may carry its original's tween: only its own counts.
            if ((tween != null && ReferenceEquals(tween.target, target)) || wps == null || wps.Count == 0)
                return;
            Vector3[] points = new Vector3[wps.Count + 1];
            float[] lengths = new float[wps.Count + 1];
            tween = TweenManager.Create(target, duration,
                () =>
                {
                    points[0] = isLocal ? target.localPosition : target.position;
                    for (int i = 0; i < wps.Count; i++)
                    {
                        points[i + 1] = relative ? points[0] + wps[i] : wps[i];
                        lengths[i + 1] = lengths[i] + Vector3.Distance(points[i], points[i + 1]);
                    }
                },
                e =>
                {
                    Vector3 p = PointAt(points, lengths, e);
                    if (isLocal)
                        target.localPosition = p;
                    else
                        target.position = p;
                });
            tween.delay = delay;
        }

        static Vector3 PointAt(Vector3[] points, float[] lengths, float e)
        {
            int last = points.Length - 1;
            float total = lengths[last];
            if (total <= 0f || e >= 1f)
                return points[last];
            if (e <= 0f)
                return points[0];
            float d = e * total;
            for (int i = 1; i <= last; i++)
            {
                if (d <= lengths[i])
                {
                    float seg = lengths[i] - lengths[i - 1];
                    float f = seg > 0f ? (d - lengths[i - 1]) / seg : 1f;
                    return points[i - 1] + (points[i] - points[i - 1]) * f;
                }
            }
            return points[last];
        }
    }
}
