/*
 * Calls VPNDetector methods directly on rules and observations built in memory, with no event log.
 * The tests cover rule matching, display formatting and availability by folder. xUnit makes a new
 * class instance for each test, so each test gets a fresh detector.
 */
using System;
using System.IO;
using System.Linq;

using Xunit;

namespace MSVPNDetector.Tests
{
    public class DetectorTests
    {
        private readonly VPNDetector detector = new VPNDetector();

        private static RRASDetectorObservation Observation(string user)
        {
            // The IP is fixed so the display test can compare it exactly.
            return new RRASDetectorObservation() { User = user, IP = "192.0.2.10", UTCTimestamp = DateTime.UtcNow };
        }

        [Fact]
        public void DefaultRuleMatchesAnyUser()
        {
            // Single requires exactly one default rule.
            RRASDetectorRule rule = detector.GetDefaultRules().Single();

            Assert.True(detector.RuleMatchesObservation(rule, Observation("anyone")));
        }

        [Fact]
        public void AccountsRuleMatchesItsAccountsWhateverTheirCase()
        {
            // Rule accounts match ignoring case, so "ALICE" matches "Alice".
            RRASDetectorRule rule = new RRASDetectorRule() { IsEnabled = true, Accounts = new[] { "Alice", "bob" } };

            Assert.True(detector.RuleMatchesObservation(rule, Observation("ALICE")));
            Assert.True(detector.RuleMatchesObservation(rule, Observation("Bob")));
            Assert.False(detector.RuleMatchesObservation(rule, Observation("carol")));
        }

        [Fact]
        public void DisabledRuleMatchesNothing()
        {
            RRASDetectorRule rule = detector.GetDefaultRules().Single();
            rule.IsEnabled = false;

            Assert.False(detector.RuleMatchesObservation(rule, Observation("anyone")));
        }

        [Fact]
        public void DisplayGivesSourceAddressAndAccounts()
        {
            RRASDetectorObservation observation = Observation("alice");

            Assert.Equal("192.0.2.10", detector.FormatObservationInfo(observation).Single().Value);
            Assert.Equal("192.0.2.10", detector.GetAccessReportFormattedExtra(observation));
            // The expected value is the accounts joined with ", " in lower case, so "Alice" shows
            // as "alice". The default rule gives null, which Program prints as "all".
            Assert.Equal("alice, bob", detector.FormatRuleInfo(new RRASDetectorRule() { Accounts = new[] { "Alice", "bob" } }).Single().Value);
            Assert.Null(detector.FormatRuleInfo(detector.GetDefaultRules().Single()).Single().Value);
        }

        [Fact]
        public void UnavailableWhenItsFolderDoesNotExist()
        {
            // The same detector is pointed first at a folder that does not exist and then at a
            // real one, so the later UseLocation call decides availability.
            detector.UseLocation(Path.Combine(AppContext.BaseDirectory, "missing"));
            Assert.Equal("the Detector folder does not exist", detector.CanRunInEnvironment.Reason);

            detector.UseLocation(AppContext.BaseDirectory);
            Assert.True(detector.CanRunInEnvironment.Available);
        }
    }
}
