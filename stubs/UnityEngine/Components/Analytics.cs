// Stand-in of the Unity Analytics API (UnityEngine.Analytics.AnalyticsEvent, AnalyticsResult): not the real service. Events go to Debug.Log.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Every call returns Ok, whereas Unity Analytics returns other results when it is disabled,
    /// not initialized or given invalid data.
    /// </summary>
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
        TooManyItems = 3,
        SizeLimitReached = 4,
        TooManyRequests = 5,
        InvalidData = 6,
        UnsupportedPlatform = 7
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult LevelStart(int levelIndex, IDictionary<string, object> eventData = null)
        {
            return Send("level_start", levelIndex, eventData);
        }

        public static AnalyticsResult LevelComplete(int levelIndex, IDictionary<string, object> eventData = null)
        {
            return Send("level_complete", levelIndex, eventData);
        }

        static AnalyticsResult Send(string eventName, int levelIndex, IDictionary<string, object> eventData)
        {
            StringBuilder sb = new StringBuilder("Analytics event ").Append(eventName).Append(": level_index=").Append(levelIndex);
            if (eventData != null)
                foreach (KeyValuePair<string, object> kv in eventData)
                    sb.Append(", ").Append(kv.Key).Append('=').Append(kv.Value);
            Debug.Log(sb.ToString());
            return AnalyticsResult.Ok;
        }
    }
}
