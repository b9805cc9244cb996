// Stand-in for Plugin.GoogleAnalytics (not served): an in-memory tracker that keeps every hit it is sent, with no network.
using System;
using System.Collections.Generic;
using Plugin.GoogleAnalytics.Abstractions;

namespace Plugin.GoogleAnalytics
{
    public class GoogleAnalytics
    {
        public static GoogleAnalytics Current { get; } = new GoogleAnalytics();

        /// <summary>
        /// Nothing in this stub reads these settings, while the real plugin uses them, the tracking
        /// id among them, to set up its tracker.
        /// </summary>
        public ITrackerConfig Config { get; } = new MemoryTrackerConfig();

        public ITracker Tracker { get; } = new MemoryTracker();

        /// <summary>The tracker exists from the start, so there is nothing left to set up.</summary>
        public void InitTracker()
        {
        }

        private class MemoryTrackerConfig : ITrackerConfig
        {
            public string TrackingId { get; set; }
            public string AppId { get; set; }
            public string AppName { get; set; }
            public bool UseSecure { get; set; }
            public bool ReportUncaughtExceptions { get; set; }
        }

        private class MemoryTracker : ITracker
        {
            private readonly List<string> _hits = new List<string>();

            public IReadOnlyList<string> Hits
            {
                get { lock (_hits) return _hits.ToArray(); }
            }

            public void ClearHits()
            {
                lock (_hits) _hits.Clear();
            }

            public void Add(string type, string category, string action, string label, long? value = null)
            {
                lock (_hits) _hits.Add($"{type} {category} {action} {label} {value}".TrimEnd());
            }

            public void SendView(string screenName) => Add("screen", screenName, null, null);

            public void SendTiming(TimeSpan time, string category, string variable, string label) => Add("timing", category, variable, label, (long)time.TotalMilliseconds);

            public void SetEndSession(bool value) => Add("session", "end", value.ToString(), null);

            public void SetStartSession(bool value) => Add("session", "start", value.ToString(), null);

            public void SendEvent(string category, string action, string label, long value = 0) => Add("event", category, action, label, value);

            public void SetCustomDimension(int index, string value) => Add("dimension", index.ToString(), value, null);

            public void SendException(string description, bool isFatal) => Add("exception", description, isFatal ? "fatal" : "nonfatal", null);

            public void SendException(Exception exception, bool isFatal) => SendException(exception.ToString(), isFatal);
        }
    }
}

namespace Plugin.GoogleAnalytics.Abstractions
{
    public interface ITrackerConfig
    {
        string TrackingId { get; set; }
        string AppId { get; set; }
        string AppName { get; set; }
        bool UseSecure { get; set; }
        bool ReportUncaughtExceptions { get; set; }
    }

    public interface ITracker
    {
        /// <summary>Every hit received, oldest first, as "type category action label value".</summary>
        IReadOnlyList<string> Hits { get; }
        void ClearHits();
        void SendView(string screenName);
        void SendTiming(TimeSpan time, string category, string variable, string label);
        void SetEndSession(bool value);
        void SetStartSession(bool value);
        void SendEvent(string category, string action, string label, long value = 0);
        void SetCustomDimension(int index, string value);
        void SendException(string description, bool isFatal);
        void SendException(Exception exception, bool isFatal);
    }
}
