/*
 * Checks how the discount countdown service reads, repairs and rewrites its start time in the
 * machine-wide registry, and what remaining time it reports. Each test sets the stored value
 * through Stored, builds a service, reads RemainingTime or waits for one TimeUpdated tick, then
 * reads the value back. The value captured in the constructor is written back in Dispose. Times
 * are compared within five seconds either way, since the service and the test each read the clock
 * separately.
 */
using System;
using System.Globalization;
using System.Windows.Threading;
using iCareFone.DiscountPopup.Services;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.DiscountPopup
{
    /// <summary>
    /// The countdown's start time in HKLM\SOFTWARE\Peldabex\iCarefone\DiscountStartTime; the value
    /// found before a test is put back after it.
    /// </summary>
    public class DiscountTimerServiceTests : IDisposable
    {
        private const string Format = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Captured before the test body writes anything; null when no value exists, and setting
        /// null in Dispose then deletes the value.
        /// </summary>
        private readonly object _saved = Stored;

        /// <summary>
        /// Each access opens the key anew: Mono drops a key handle once another handle of the same
        /// key is closed, as the service's own accesses do.
        /// </summary>
        private static object Stored
        {
            get { using (var key = Open()) return key.GetValue("DiscountStartTime"); }
            set
            {
                using (var key = Open())
                {
                    if (value == null) key.DeleteValue("DiscountStartTime", false);
                    else key.SetValue("DiscountStartTime", value);
                }
            }
        }

        private static RegistryKey Open()
        {
            // On a 64-bit OS the 64-bit view avoids the WOW6432Node redirection a 32-bit process
            // gets, so the test uses the same key whatever its bitness.
            var view = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
            // CreateSubKey opens the key writable, creating it when missing; the returned key
            // stays usable after the base key is disposed.
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                return machine.CreateSubKey(@"SOFTWARE\Peldabex\iCarefone");
        }

        public void Dispose() => Stored = _saved;

        private static void AssertNear(TimeSpan expected, TimeSpan actual) =>
            Assert.InRange(actual, expected - TimeSpan.FromSeconds(5), expected + TimeSpan.FromSeconds(5));

        [Fact]
        public void StoredStartTimeGivesTheTimeSinceIt()
        {
            // Exact format with the invariant culture, such as 2026-01-02 00:04:05.
            var stored = DateTime.Now.AddHours(-3).ToString(Format, CultureInfo.InvariantCulture);
            Stored = stored;

            using (var timer = new DiscountTimerService())
            {
                AssertNear(TimeSpan.FromHours(3), timer.RemainingTime);
            }
            // A well-formed value is left as it was.
            Assert.Equal(stored, Stored);
        }

        [Fact]
        public void MalformedStartTimeIsReplacedByOneADayBack()
        {
            // Unparseable, so the service replaces it with a time 24 hours before now, which both
            // checks below confirm.
            Stored = "not a time";

            using (var timer = new DiscountTimerService())
            {
                AssertNear(TimeSpan.FromHours(24), timer.RemainingTime);
            }
            var stored = DateTime.ParseExact((string)Stored, Format, CultureInfo.InvariantCulture);
            AssertNear(TimeSpan.FromDays(1), DateTime.Now - stored);
        }

        [Fact]
        public void OlderFormatIsRewrittenInTheExactOne()
        {
            var start = DateTime.Now.AddHours(-5);
            // Slashes in place of dashes; after construction the same second must be stored in the
            // dash format.
            Stored = start.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);

            using (new DiscountTimerService())
            {
            }
            Assert.Equal(start.ToString(Format, CultureInfo.InvariantCulture), Stored);
        }

        [Fact]
        public void TickAtZeroRestartsTheDay()
        {
            // Starts at zero remaining, so the first tick must begin a new day and report 24 hours
            // less one second.
            using (var timer = new DiscountTimerService(TimeSpan.Zero))
            {
                // PushFrame pumps the dispatcher until the handler sets Continue to false, so the
                // test waits for the first tick without sleeping.
                var frame = new DispatcherFrame();
                var updates = new System.Collections.Generic.List<TimeSpan>();
                timer.TimeUpdated += (sender, remaining) => { updates.Add(remaining); frame.Continue = false; };
                timer.Start();
                Dispatcher.PushFrame(frame);

                Assert.Equal(TimeSpan.FromHours(24) - TimeSpan.FromSeconds(1), updates[0]);
            }
        }
    }
}
