// Stand-in for the GameAnalytics SDK: business events are recorded in memory, nothing is sent.
using System.Collections.Generic;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        /// <summary>Every business event, as "currency amount itemType itemId cartType".</summary>
        public static readonly List<string> BusinessEvents = new List<string>();

        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            BusinessEvents.Add(currency + " " + amount + " " + itemType + " " + itemId + " " + cartType);
        }
    }
}
