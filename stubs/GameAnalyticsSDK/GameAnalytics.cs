// Stand-in for the GameAnalytics SDK: its server can't be reached, so each call writes a line.
// See README.md.
using System;
using System.Globalization;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void Initialize()
        {
            Console.WriteLine("GameAnalytics: initialized");
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Console.WriteLine("GameAnalytics: design event " + eventName + " = " + eventValue.ToString(CultureInfo.InvariantCulture));
        }
    }
}
