/*
 * Watches the Windows System event log for RemoteAccess provider events and turns events 20271
 * (Success false) and 20274 (Success true) into observations for the listener given to Start. Each
 * written record reaches GetDataEvent, which reads the user, IP and creation time from the event
 * XML. It hands them to InitializeObservation, which returns null when CheckIfObservationIsValid
 * finds a field missing. The listener's cancellation token disables the watcher. Rules narrow
 * matching to lowercase account names, and availability follows the folder check in UseLocation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Xml.Linq;
using Obvilin.ProviderInterface;

namespace MSVPNDetector
{
    [Detector(5)]
    public class VPNDetector : IDetector<RRASDetectorRule, RRASDetectorObservation>
    {
        /// <summary>
        /// Created with the detector and returned unchanged by ManagementUI.
        /// </summary>
        private RRASDetectorUI _ui = new RRASDetectorUI();
        /// <summary>
        /// Shared with UseLocation, which writes its flag, and CanRunInEnvironment, which reads it.
        /// </summary>
        private readonly DetectorEnvironment environment = new DetectorEnvironment();

        /// <summary>
        /// Set by Start and cleared by the cancellation callback; null until Start runs.
        /// </summary>
        private EventLogWatcher EventLogWatcher;
        private IDetectorObservationListener<RRASDetectorObservation> Listener;
        #region Detection



        /// <summary>
        /// Registers the cancellation callback once the watcher is enabled. If the token is already
        /// cancelled, the callback runs at once and stops the watcher that was just created.
        /// </summary>
        public void Start(IDetectorObservationListener<RRASDetectorObservation> observationListener)
        {
            // Stored before the watcher is enabled, since GetDataEvent reads Listener as soon as a
            // record arrives.
            this.Listener = observationListener;

            // XPath filter over the System log that keeps only events whose provider is
            // RemoteAccess; the event id is checked later in GetDataEvent.
            string query = "*[System[Provider[@Name = 'RemoteAccess']]]";
            EventLogQuery eventsQuery = new EventLogQuery("System", PathType.LogName, query);

            EventLogWatcher = new EventLogWatcher(eventsQuery);
            // The handler is attached before Enabled is set, so no record written after enabling
            // goes unhandled.
            EventLogWatcher.EventRecordWritten += GetDataEvent;
            EventLogWatcher.Enabled = true;

            this.Listener.CancellationToken.Register(() =>
            {
                if (EventLogWatcher != null)
                {
                    EventLogWatcher.Enabled = false;
                    EventLogWatcher = null;
                }
            });
        }




        public void GetDataEvent(Object obj, EventRecordWrittenEventArgs arg)
        {

            // Runs once per matching record. The record is read through its XML form, whose
            // elements live in the event schema namespace below, so every lookup must carry ns.
            XDocument eventXML = XDocument.Parse(arg.EventRecord.ToXml());
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events/event";

            // Picks the one EventData element that has Data children. If there is none,
            // eventData is null, which events other than 20271 and 20274 never read. If there
            // are several, SingleOrDefault throws.
            List<XElement> eventData = eventXML.Root.Elements(ns + "EventData")
                .SingleOrDefault(e => e.Element(ns + "Data") != null)
                ?.Elements(ns + "Data")
                .ToList();
            // DateTime.Parse turns a SystemTime value ending in Z into local time, and
            // ToUniversalTime converts it back to UTC for the observation.
            DateTime date = DateTime.Parse(eventXML.Root.Element(ns + "System").Element(ns + "TimeCreated").Attribute("SystemTime").Value).ToUniversalTime();

            if (arg.EventRecord.Id == 20271) //if fail
            {
                // The second and third Data elements are passed as user and IP; an event with
                // fewer than three Data elements, or none, throws here instead of recording.
                RRASDetectorObservation observation = InitializeObservation(eventData[1].Value, eventData[2].Value, arg.EventRecord.Id, date);
                if (observation != null)
                {
                    Listener.RecordObservation(observation);
                }
            }
            else if (arg.EventRecord.Id == 20274) //if success
            {
                // Same extraction as the 20271 branch; only the id differs, and
                // InitializeObservation turns it into Success true.
                RRASDetectorObservation observation = InitializeObservation(eventData[1].Value, eventData[2].Value, arg.EventRecord.Id, date);
                if (observation != null)
                {
                    Listener.RecordObservation(observation);
                }
            }
            else
            {
                return;
            }

        }

        public IDetectorUIInterface<RRASDetectorRule, RRASDetectorObservation> ManagementUI
        {
            get { return _ui; }
        }


        //Initialize an Observation Record
        public RRASDetectorObservation InitializeObservation(string User, string IP, int eventId, DateTime ? date)
        {
            // The date passed from GetDataEvent always has a value, so the null branch only
            // applies to other callers.
            RRASDetectorObservation thisObservation = new RRASDetectorObservation();
            if (date == null)
            {
                return null;
            }
            else
            {
                // The id sets Success; an id other than 20271 or 20274 leaves the fields unset
                // before the validity check.
                if (eventId == 20271)
                {
                    thisObservation.IP = IP;
                    thisObservation.User = User;
                    thisObservation.UTCTimestamp = (DateTime)date;
                    thisObservation.Success = false;
                }
                else if (eventId == 20274)
                {
                    thisObservation.IP = IP;
                    thisObservation.User = User;
                    thisObservation.UTCTimestamp = (DateTime)date;
                    thisObservation.Success = true;
                }
                // A blank user or IP, for example from an empty Data element, yields null, and
                // GetDataEvent then records nothing.
                if (CheckIfObservationIsValid(thisObservation))
                {
                    return thisObservation;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// An observation is valid only with a non-default timestamp and a user and IP that are not
        /// blank.
        /// </summary>
        public bool CheckIfObservationIsValid(RRASDetectorObservation observation)
        {
            if(observation.UTCTimestamp != DateTime.MinValue && !string.IsNullOrWhiteSpace(observation.User) && !string.IsNullOrWhiteSpace(observation.IP))
            {
                return true;
            }
            return false;
        }

        #endregion Detection
        #region Detector metadata

        public string FriendlyDetectorName
        {
            get
            {
                return "RRAS VPN";
            }
        }

        public string DetectorType
        {
            get
            {
                return "com.obvilin.MSRRAS";
            }
        }

        public string UsageWarning
        {
            get
            {
                // no warning needed
                return null;
            }
        }

        /// <summary>
        /// Reports unavailable when the folder handed to UseLocation does not exist.
        /// </summary>
        public ProviderAvailabilityResult CanRunInEnvironment
        {
            get
            {
                // The flag starts true, so the detector reports available until UseLocation finds
                // the folder missing.
                if (!environment.CanRunInEnvironment)
                {
                    return ProviderAvailabilityResult.IsUnavailableBecause("the Detector folder does not exist", new DiagnosticMessage[0]);
                }

                return ProviderAvailabilityResult.IsAvailable;
            }
        }

        #endregion Detector metadata
        #region Rule management


        /// <summary>
        /// Accounts is left null on the default rule, so RuleMatchesObservation accepts every
        /// account for it.
        /// </summary>
        public RRASDetectorRule[] GetDefaultRules()
        {
            // populate with meaningful default rule(s) covering a wide range
            // of uses that may be useful in any environment's network
            return new RRASDetectorRule[]
            {
                new RRASDetectorRule()
                {
                    //Default rule, event values a bit low so they show up, for testing
                    Name = "Catch all",
                    IsEnabled = true,
                    TriggerWindow = TimeSpan.FromHours(2),
                    OccurrencesCount = 5,
                    LockoutDuration = TimeSpan.FromHours(1),
                    Priority = 1
                }
            };
        }
        #endregion Rule management
        #region Observation management

        public void StartObserver(IDetectorObservationListener<RRASDetectorObservation> observationListener)
        {
            Start(observationListener);
        }

        public void UseLocation(string pathToDetectorFolder)
        {
            // Each call overwrites the flag, so the last folder checked decides availability; a
            // null or empty path gives false.
            environment.CanRunInEnvironment = System.IO.Directory.Exists(pathToDetectorFolder);
        }

        #endregion Observation management
        #region Display management

        public string FormatCompositeAccountName(RRASDetectorObservation observation)
        {
            // Returns the user exactly as read from the event, without the lowercasing that rule
            // matching applies.
            return observation.User;
        }

        public KeyValuePair<string, string>[] FormatObservationInfo(RRASDetectorObservation observation)
        {
            return new KeyValuePair<string, string>[] {
                new KeyValuePair<string, string>("IP address", observation.IPAddress.ToString()),
            };
        }

        /// <summary>
        /// One shared array is returned for every rule whose Accounts is null, so callers receive
        /// the same instance each time.
        /// </summary>
        private static readonly KeyValuePair<string, string>[] _noRuleInfo = new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("Accounts", null) };
        public KeyValuePair<string, string>[] FormatRuleInfo(RRASDetectorRule rule)
        {
            var accountsList = rule.Accounts;

            if (accountsList != null)
            {
                // Accounts are already lowercase from the rule's setter, so for example {"x", "y"}
                // is shown as "x, y".
                return new KeyValuePair<string, string>[] { new KeyValuePair<string, string>("Accounts", string.Join(", ", accountsList)) };
            }

            return _noRuleInfo;
        }

        public string GetAccessReportFormattedExtra(RRASDetectorObservation observation)
        {
            // Shows IPAddress from the base observation, not the IP member that
            // InitializeObservation sets.
            return observation.IPAddress.ToString();
        }

        #endregion Display management
        #region Other

        public bool IsIgnorableDuplicate(RRASDetectorObservation earlierObservation, RRASDetectorObservation laterObservation)
        {
            // re-sends of one event cannot be told apart from separate events
            // with the same details, so no observation is treated as a duplicate

            return false;
        }
        public bool IsIgnorableOtherReason(RRASDetectorObservation observation)
        {
            // no observations are ignored for other reasons

            return false;
        }

        public bool RuleMatchesObservation(RRASDetectorRule rule, RRASDetectorObservation observation)
        {

            // A disabled rule never matches, whatever its accounts.
            if (!rule.IsEnabled)
            {
                return false;
            }

            // Null or empty Accounts matches any observation, even one with a blank user.
            // Otherwise the user is lowercased and looked up, so user Admin matches a rule listing
            // admin.
            string[] accounts = rule.Accounts;
            string CurrentUserName = observation.User;

            // check that the userscope matches
            return accounts == null || !accounts.Any() || (!string.IsNullOrWhiteSpace(CurrentUserName) && accounts.Contains(CurrentUserName.ToLowerInvariant()));
        }

        #endregion Other

        public string UserOrOtherOriginDescription(RRASDetectorObservation observation)
        {
            // Same value as FormatCompositeAccountName: the user as read from the event.
            return observation.User;
        }

    }
}
