// Stands in for the GameAnalytics SDK: design and resource events are recorded in Events.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType { Source = 1, Sink = 2 }

    public class GameAnalytics
    {
        public static readonly List<string> Events = new List<string>();

        public static void NewDesignEvent(string eventName)
        {
            Events.Add(eventName);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Events.Add(flowType + " " + amount + " " + currency + " " + itemType + " " + itemId);
        }
    }
}
