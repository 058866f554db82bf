// Stand-in for the Windows event log reader (System.Diagnostics.Eventing.Reader) and its logs, which
// this machine does not have. On .NET, System.Core forwards these types to this assembly. Logs live
// in memory: EventLogStandIn.Write puts an event in a log, as a Windows service would, and hands it
// to each enabled watcher of that log whose XPath query selects it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }

    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            Query = query;
        }

        internal string Path { get; }
        internal string Query { get; }
    }

    public class EventRecord
    {
        private readonly string _xml;

        internal EventRecord(string xml, int id)
        {
            _xml = xml;
            Id = id;
        }

        public int Id { get; }

        public string ToXml()
        {
            return _xml;
        }
    }

    public class EventRecordWrittenEventArgs : EventArgs
    {
        internal EventRecordWrittenEventArgs(EventRecord eventRecord)
        {
            EventRecord = eventRecord;
        }

        public EventRecord EventRecord { get; }
    }

    public class EventLogWatcher
    {
        private readonly EventLogQuery _query;

        public EventLogWatcher(EventLogQuery eventQuery)
        {
            _query = eventQuery;
        }

        public event EventHandler<EventRecordWrittenEventArgs> EventRecordWritten;

        public bool Enabled
        {
            set { EventLogStandIn.SetEnabled(this, value); }
        }

        internal void Deliver(XDocument plainEvent, EventRecord record)
        {
            if (plainEvent.XPathSelectElement(_query.Query) != null)
            {
                EventRecordWritten?.Invoke(this, new EventRecordWrittenEventArgs(record));
            }
        }

        internal string LogName
        {
            get { return _query.Path; }
        }
    }

    /// <summary>
    /// The in-memory logs: which watchers are enabled, and the one way to write an event.
    /// </summary>
    public static class EventLogStandIn
    {
        private static readonly List<EventLogWatcher> _enabled = new List<EventLogWatcher>();

        /// <summary>
        /// Writes an event, given as the XML that Windows logs, to the named log. Each enabled
        /// watcher of that log whose query selects the event gets a record of it, on this thread.
        /// Queries match on local names, so the event's namespace does not matter.
        /// </summary>
        public static void Write(string logName, string eventXml)
        {
            XDocument plainEvent = XDocument.Parse(eventXml);
            foreach (XElement element in plainEvent.Descendants())
            {
                element.Name = element.Name.LocalName;
            }
            XElement eventId = plainEvent.Root.Element("System")?.Element("EventID");
            EventRecord record = new EventRecord(eventXml, eventId == null ? 0 : (int)eventId);

            EventLogWatcher[] watchers;
            lock (_enabled)
            {
                watchers = _enabled.Where(w => string.Equals(w.LogName, logName, StringComparison.OrdinalIgnoreCase)).ToArray();
            }
            foreach (EventLogWatcher watcher in watchers)
            {
                watcher.Deliver(plainEvent, record);
            }
        }

        internal static void SetEnabled(EventLogWatcher watcher, bool enabled)
        {
            lock (_enabled)
            {
                _enabled.Remove(watcher);
                if (enabled)
                {
                    _enabled.Add(watcher);
                }
            }
        }
    }
}
