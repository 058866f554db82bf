/*
 * Runs the VPN detector as a console host. It points the detector at the program's own folder and
 * stops with the reason if the detector says it cannot run. Otherwise it prints the detector's
 * name, any warning and its default rules, then registers a ConsoleListener with the detector.
 * Each non-blank line of standard input is written to the System log through EventLogStandIn, and
 * the detector passes what it observes to the listener, which prints it. When input ends, the
 * listener's token is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Threading;

using MSVPNDetector;

using Obvilin.ProviderInterface;

namespace Example
{
    /// <summary>
    /// The shortest host: loads the detector, starts it, and prints each observation it reports.
    /// Each line of standard input is an event's XML, written to the stand-in System log as the
    /// RemoteAccess service writes it on Windows.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            VPNDetector detector = new VPNDetector();
            // The availability check below depends on this folder: DetectorTests expects a folder
            // that does not exist to make the detector unavailable, so UseLocation has to come
            // first.
            detector.UseLocation(AppContext.BaseDirectory);
            ProviderAvailabilityResult availability = detector.CanRunInEnvironment;
            if (!availability.Available)
            {
                Console.WriteLine("Detector unavailable: " + availability.Reason);
                return;
            }

            Console.WriteLine("Detector: " + detector.FriendlyDetectorName + " (" + detector.DetectorType + ")");
            if (detector.UsageWarning != null)
            {
                Console.WriteLine("Warning: " + detector.UsageWarning);
            }
            RRASDetectorRule[] rules = detector.GetDefaultRules();
            foreach (RRASDetectorRule rule in rules)
            {
                // A rule that names no accounts gets a null value from FormatRuleInfo, which
                // Format prints as "all".
                Console.WriteLine("Rule: " + rule.Name + " " + Format(detector.FormatRuleInfo(rule)));
            }

            // The listener keeps the rules so that it can list, for each printed observation, the
            // names of the rules that match it.
            ConsoleListener listener = new ConsoleListener(detector, rules);
            detector.StartObserver(listener);
            string line;
            // ReadLine gives null when standard input closes, and that ends the loop.
            while ((line = Console.ReadLine()) != null)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // Blank lines are skipped. Each other line must hold a whole event's XML.
                    EventLogStandIn.Write("System", line);
                }
            }
            // Cancelling the token tells the detector that this listener wants no more
            // observations. DetectionTests expects a cancelled listener to receive nothing.
            listener.Cancellation.Cancel();
        }

        /// <summary>
        /// Joins the pairs as "key: value" separated by ", ", and prints a null value as "all". For
        /// example, pairs (A, "x") and (B, null) give "A: x, B: all".
        /// </summary>
        internal static string Format(KeyValuePair<string, string>[] info)
        {
            return string.Join(", ", info.Select(i => i.Key + ": " + (i.Value ?? "all")));
        }
    }

    internal class ConsoleListener : IDetectorObservationListener<RRASDetectorObservation>
    {
        private readonly VPNDetector _detector;
        private readonly RRASDetectorRule[] _rules;
        /// <summary>
        /// The last observation received, including any that were ignored. It is null until the
        /// first observation arrives.
        /// </summary>
        private RRASDetectorObservation _previous;

        public readonly CancellationTokenSource Cancellation = new CancellationTokenSource();

        public ConsoleListener(VPNDetector detector, RRASDetectorRule[] rules)
        {
            _detector = detector;
            _rules = rules;
        }

        public CancellationToken CancellationToken { get { return Cancellation.Token; } }

        public void RecordObservation(RRASDetectorObservation observation)
        {
            // The duplicate check has to read _previous before it is overwritten on the next line.
            bool ignorable = _detector.IsIgnorableOtherReason(observation)
                || (_previous != null && _detector.IsIgnorableDuplicate(_previous, observation));
            // This is set even for ignored observations, so a run of repeats is compared pairwise
            // with the one just before, not with the last printed one.
            _previous = observation;
            if (ignorable)
            {
                return;
            }
            // The "u" format drops fractional seconds and appends Z without converting. For
            // example, 10:15:30.5 UTC prints as "2026-12-13 10:15:30Z". If no rule matches,
            // nothing follows "rules: ".
            Console.WriteLine(observation.UTCTimestamp.ToString("u") + " " + (observation.Success ? "success" : "failure")
                + " " + _detector.FormatCompositeAccountName(observation) + " " + Program.Format(_detector.FormatObservationInfo(observation))
                + " rules: " + string.Join(", ", _rules.Where(r => _detector.RuleMatchesObservation(r, observation)).Select(r => r.Name)));
        }
    }
}
