// Stand-in for the MarkedUp analytics client, which needs its analytics service: it keeps the
// key it was initialised with and the events it was given.
using System.Collections.Generic;

namespace MarkedUp
{
    public static class AnalyticClient
    {
        private static readonly List<string> ms_sessionEvents = new List<string>();

        public static string ApiKey { get; private set; }

        public static IReadOnlyList<string> SessionEvents
        {
            get { return ms_sessionEvents; }
        }

        public static void Initialize(string _apiKey)
        {
            ApiKey = _apiKey;
        }

        public static void SessionEvent(string _eventName)
        {
            ms_sessionEvents.Add(_eventName);
        }
    }
}
