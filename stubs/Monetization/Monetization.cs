// Stand-in of the Unity Ads Monetization API (UnityEngine.Monetization): not the real ad service; no ad is ready unless a test makes one ready.
using System.Collections.Generic;

namespace UnityEngine.Monetization
{
    public enum ShowResult
    {
        Finished,
        Skipped,
        Failed
    }

    public delegate void ShowAdFinishCallback(ShowResult finishState);

    public class PlacementContent
    {
        public string placementId { get; private set; }

        internal PlacementContent(string placementId)
        {
            this.placementId = placementId;
        }
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        internal ShowAdPlacementContent(string placementId) : base(placementId)
        {
        }

        // An ad made ready by a test ends with the result the test gave; with none ready it fails at once.
        public void Show(ShowAdFinishCallback callback)
        {
            ShowResult result;
            if (Monetization.take(placementId, out result))
            {
                Monetization.shown.Add(placementId);
            }
            else
            {
                result = ShowResult.Failed;
            }

            if (callback != null)
            {
                callback(result);
            }
        }
    }

    public static class Monetization
    {
        static readonly Dictionary<string, Queue<ShowResult>> readyAds = new Dictionary<string, Queue<ShowResult>>();

        // Control surface for tests: placement ids of the ads shown so far, in order.
        public static readonly List<string> shown = new List<string>();

        public static bool IsReady(string placementId)
        {
            Queue<ShowResult> queue;
            return placementId != null && readyAds.TryGetValue(placementId, out queue) && queue.Count > 0;
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            if (placementId == null)
            {
                return null;
            }
            return new ShowAdPlacementContent(placementId);
        }

        // Control surface for tests: makes one ad of this placement ready; showing it ends with the given result.
        public static void MakeReady(string placementId, ShowResult result)
        {
            Queue<ShowResult> queue;
            if (!readyAds.TryGetValue(placementId, out queue))
            {
                queue = new Queue<ShowResult>();
                readyAds[placementId] = queue;
            }
            queue.Enqueue(result);
        }

        // Control surface for tests: no ad ready, none shown.
        public static void Reset()
        {
            readyAds.Clear();
            shown.Clear();
        }

        internal static bool take(string placementId, out ShowResult result)
        {
            Queue<ShowResult> queue;
            if (placementId != null && readyAds.TryGetValue(placementId, out queue) && queue.Count > 0)
            {
                result = queue.Dequeue();
                return true;
            }
            result = ShowResult.Failed;
            return false;
        }
    }
}
