/*
 * Checks platform services reached through the engine interface: analytics, language, DPI,
 * network, touch, URL launching, accelerometer readings and asset path stripping. Where the answer
 * depends on the machine, the expected value comes from the same platform API.
 */
using System;
using System.Globalization;
using System.Linq;
using Windows.Devices.Input;
using Windows.Devices.Sensors;
using Windows.Networking.Connectivity;
using Xunit;

namespace WinMetroRunner.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void AnalyticsClientGetsTheKeyAndEvents()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;

            cpp.MarkedUp_StartSession("key1");
            cpp.MarkedUp_LogEvent("start");
            // The four strings form two key and value pairs, written after the name as { item =
            // sword, gold = 30 }; the engine command form below logs the bare name.
            cpp.MarkedUp_LogEventEx("buy", false, 2, new[] { "item", "sword", "gold", "30" });
            engine.Run("MarkedUp_LogEventEx buy");

            Assert.Equal("key1", MarkedUp.AnalyticClient.ApiKey);
            // TakeLast(3) checks only the newest three, so earlier events in the session do not
            // matter.
            Assert.Equal(new[] { "start", "buy{ item = sword, gold = 30 }", "buy" }, MarkedUp.AnalyticClient.SessionEvents.TakeLast(3));
        }

        [Fact]
        public void PlatformQueriesAnswerFromTheMachine()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;
            CultureInfo culture = CultureInfo.CurrentUICulture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                // Only the two-letter language code is returned; the culture is restored in
                // finally so later tests keep theirs.
                Assert.Equal("de", cpp.GetLanguage());
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
            }
            Assert.Equal(96f, cpp.GetDPI());
            ConnectionProfile profile = NetworkInformation.GetInternetConnectionProfile();
            Assert.Equal(profile != null && profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess, cpp.IsNetworkAvailable());
            Assert.Equal(new TouchCapabilities().TouchPresent != 0, cpp.IsTouchscreenAvailable());
            Assert.True(cpp.OpenURL("http://example.com"));
            Assert.Equal(new Uri("http://example.com"), Windows.System.Launcher.Launched.Last());
        }

        [Fact]
        public void AccelerometerIsClampedPerAxisAndAssetsPathsLoseTheirPrefix()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;
            Accelerometer accelerometer = Accelerometer.GetDefault();

            // Each axis is clamped to the range -1 to 1 on its own: 1.7 becomes 1.0, -3.0 becomes
            // -1.0 and -0.5 is kept.
            accelerometer.ReadingChanged(accelerometer, new AccelerometerReadingChangedEventArgs(new AccelerometerReading(1.7, -0.5, -3.0)));

            Assert.Equal(new[] { 1.0, -0.5, -1.0 }, new[] { cpp.GetAccelX(), cpp.GetAccelY(), cpp.GetAccelZ() });
            Assert.Equal("Assets\\a.png", cpp.StripAssetsPath("C:\\app\\Assets\\a.png", "C:\\app"));
            // Forward slashes still match the backslashed prefix, and the rest keeps its own
            // slashes; a path outside the prefix comes back unchanged.
            Assert.Equal("Assets/a.png", cpp.StripAssetsPath("C:/app/Assets/a.png", "C:\\app"));
            Assert.Equal("D:\\other\\a.png", cpp.StripAssetsPath("D:\\other\\a.png", "C:\\app"));
        }
    }
}
