/*
 * Runs end-to-end tests of VPNDetector. Each test starts an observer with a RecordingListener,
 * writes event XML to the System log through EventLogStandIn, and checks the collected
 * observations right after writing, without waiting. The assertions can therefore pass only if
 * delivery to the listener has finished before Write returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Threading;

using Obvilin.ProviderInterface;
using Xunit;

namespace MSVPNDetector.Tests
{
    /// <summary>
    /// Events go through the stand-in System log to VPNDetector.StartObserver, as the host runs it.
    /// </summary>
    public class DetectionTests
    {
        /// <summary>
        /// Collects observations in the order they arrive. Disposing the listener cancels its
        /// token, so the detector stops reporting to it after the test.
        /// </summary>
        private class RecordingListener : IDetectorObservationListener<RRASDetectorObservation>, IDisposable
        {
            public readonly CancellationTokenSource Cancellation = new CancellationTokenSource();
            public readonly List<RRASDetectorObservation> Observations = new List<RRASDetectorObservation>();

            public CancellationToken CancellationToken { get { return Cancellation.Token; } }

            public void RecordObservation(RRASDetectorObservation observation)
            {
                Observations.Add(observation);
            }

            public void Dispose()
            {
                Cancellation.Cancel();
            }
        }

        /// <summary>
        /// Each call makes its own detector and starts it without calling UseLocation first.
        /// </summary>
        private static RecordingListener Start()
        {
            RecordingListener listener = new RecordingListener();
            new VPNDetector().StartObserver(listener);
            return listener;
        }

        /// <summary>
        /// A null user writes an event with no EventData.
        /// </summary>
        private static void Write(int eventId, string user, string provider = "RemoteAccess")
        {
            EventLogStandIn.Write("System",
                "<Event xmlns='http://schemas.microsoft.com/win/2004/08/events/event'><System><Provider Name='" + provider + "' />" +
                "<EventID Qualifiers='0'>" + eventId + "</EventID><TimeCreated SystemTime='2026-12-13T10:15:30.5000000Z' /></System>" +
                (user == null ? "" : "<EventData><Data>7</Data><Data>" + user + "</Data><Data>192.0.2.10</Data><Data>691</Data></EventData>") + "</Event>");
        }

        [Fact]
        public void SignInEventsBecomeObservations()
        {
            using (RecordingListener listener = Start())
            {
                // The assertions below expect event 20271 to give a failed sign-in and 20274 a
                // successful one, reported in the order written.
                Write(20271, "alice");
                Write(20274, "bob");

                Assert.Equal(2, listener.Observations.Count);
                RRASDetectorObservation failed = listener.Observations[0];
                Assert.False(failed.Success);
                Assert.Equal("alice", failed.User);
                Assert.Equal("192.0.2.10", failed.IP);
                // Kind is checked on its own line because DateTime equality compares only ticks
                // and ignores Kind.
                Assert.Equal(new DateTime(2026, 12, 13, 10, 15, 30, 500, DateTimeKind.Utc), failed.UTCTimestamp);
                Assert.Equal(DateTimeKind.Utc, failed.UTCTimestamp.Kind);
                Assert.True(listener.Observations[1].Success);
                Assert.Equal("bob", listener.Observations[1].User);
            }
        }

        [Fact]
        public void OtherEventsAndBlankUsersGiveNoObservation()
        {
            using (RecordingListener listener = Start())
            {
                // Each write is a case that must give no observation: ID 20272, ID 20106 with no
                // EventData, the right ID from another provider, and a user that is only a space.
                Write(20272, "alice");
                Write(20106, null);
                Write(20271, "alice", "OtherProvider");
                Write(20271, " ");

                Assert.Empty(listener.Observations);
            }
        }

        [Fact]
        public void CancelledListenerGetsNoObservation()
        {
            // One listener is cancelled after StartObserver and the other before it. The single
            // write that follows must reach neither of them.
            RecordingListener cancelledLater = Start();
            cancelledLater.Cancellation.Cancel();
            RecordingListener cancelledBefore = new RecordingListener();
            cancelledBefore.Cancellation.Cancel();
            new VPNDetector().StartObserver(cancelledBefore);

            Write(20271, "alice");

            Assert.Empty(cancelledLater.Observations);
            Assert.Empty(cancelledBefore.Observations);
        }
    }
}
