/*
 * Checks that the engine's tile, badge and secondary-tile calls reach the Windows notification
 * managers. Calls go either through the CPPInterface object exposed by the launched host or
 * through script lines passed to engine.Run. The calls return integer status codes that the tests
 * pin down: 0 for success, and negative values for bad JSON, too many texts, an unknown template,
 * an unpinned tile or chain calls made out of order. Expiry arguments are Unix seconds, with -1
 * meaning no expiry. Image paths under the install folder should come back relative to that
 * folder.
 */
using System;
using System.Linq;
using Windows.ApplicationModel;
using Windows.UI.Notifications;
using Windows.UI.StartScreen;
using Xunit;

namespace WinMetroRunner.Tests
{
    public class TilesTests
    {
        /// <summary>
        /// Install path used to build absolute image paths that the code under test must turn into
        /// package-relative ones.
        /// </summary>
        private static readonly string ms_install = Package.Current.InstalledLocation.Path;

        private static TileUpdater AppTile
        {
            // A new updater is made on each read, so each assertion sees the current notification
            // list.
            get { return TileUpdateManager.CreateTileUpdaterForApplication(); }
        }

        /// <summary>
        /// Makes the call with the local time zone west of UTC, then puts the machine's back.
        /// </summary>
        private static int InNewYork(Func<int> _call)
        {
            // The previous value, possibly null, is kept so the finally block can restore it, or
            // remove the variable if it was unset.
            string tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            // TimeZoneInfo caches the local zone, so the cache is cleared after changing TZ for
            // the new zone to take effect, and cleared again after restoring it.
            TimeZoneInfo.ClearCachedData();
            try
            {
                return _call();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void TileAndBadgeUpdatesReachTheStartScreen()
        {
            var cpp = (CPPInterface)AppHost.Launch().Interface;

            // Run west of UTC, an expiry of 86400 must still come out as that exact UTC instant.
            // The template name is matched regardless of case, here in lower camel case and below
            // in all capitals.
            Assert.Equal(0, InNewYork(() => cpp.TileNotification("tileSquareBlock", "{\"text\":[\"12\",\"Points\"]}", "t1", 86400)));
            TileNotification tile = AppTile.Notifications[0];
            // Each text array entry becomes a numbered text element, in array order.
            Assert.Contains("<text id=\"1\">12</text><text id=\"2\">Points</text>", tile.Content.GetXml());
            Assert.Equal("t1", tile.Tag);
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(86400), tile.ExpirationTime.Value);

            string json = "{\"text\":[\"Hi\"],\"image\":[\"" + ms_install + "/Assets/x.png\"]}";
            Assert.Equal(0, cpp.TileNotification("TILESQUAREPEEKIMAGEANDTEXT04", json, "t2", -1));
            tile = AppTile.Notifications[0];
            // The absolute install-folder path is expected back as the package-relative
            // Assets/x.png.
            Assert.Contains("src=\"Assets/x.png\"", tile.Content.GetXml());
            // An expiry of -1 leaves the notification with no expiration time.
            Assert.Null(tile.ExpirationTime);
            cpp.TileClear();
            Assert.Empty(AppTile.Notifications);

            // An empty tile id targets the app badge. A numeric value with a tile id targets that
            // secondary tile's badge.
            cpp.BadgeNotification("alert", "");
            Assert.Equal("<badge value=\"alert\" />", BadgeUpdateManager.CreateBadgeUpdaterForApplication().Badge.Content.GetXml());
            cpp.BadgeNotification(5, "sec1");
            Assert.Equal("<badge value=\"5\" />", BadgeUpdateManager.CreateBadgeUpdaterForSecondaryTile("sec1").Badge.Content.GetXml());
            cpp.BadgeClear();
            Assert.Null(BadgeUpdateManager.CreateBadgeUpdaterForApplication().Badge);

            cpp.NotificationQueueEnable(true);
            Assert.True(AppTile.IsNotificationQueueEnabled);
            cpp.NotificationQueueEnable(false);
        }

        [Fact]
        public async System.Threading.Tasks.Task SecondaryTilePinsAndDeletes()
        {
            var engine = AppHost.Launch();

            // Script arguments are split on spaces, with quotes around the path. In order they are
            // id, short name, display name, arguments, comma-separated options matched regardless
            // of case, logo, wide logo and foreground text.
            engine.Run("SecondaryTilePin sec1 Short Display level=3 ShowNameOnLogo,copyondeployment \"" + ms_install + "/Assets/Logo.png\" ms-appx:///Assets/Wide.png light");
            SecondaryTile tile = (await SecondaryTile.FindAllAsync()).Single(t => t.TileId == "sec1");
            Assert.Equal(("Short", "Display", "level=3"), (tile.ShortName, tile.DisplayName, tile.Arguments));
            Assert.Equal(TileOptions.ShowNameOnLogo | TileOptions.CopyOnDeployment, tile.TileOptions);
            // An install-folder path and an ms-appx URI both end up as ms-appx URIs.
            Assert.Equal((new Uri("ms-appx:///Assets/Logo.png"), new Uri("ms-appx:///Assets/Wide.png")), (tile.Logo, tile.WideLogo));
            Assert.Equal(ForegroundText.Light, tile.ForegroundText);

            engine.Run("SecondaryTileDelete sec1");
            // Deleting an id that was never pinned must not throw.
            engine.Run("SecondaryTileDelete nosuch");
            Assert.False(SecondaryTile.Exists("sec1"));
        }

        [Fact]
        public void NotificationChainBuildsOneTileAndKeepsItsOrder()
        {
            var cpp = (CPPInterface)AppHost.Launch().Interface;

            // -2 marks a chain call made while no chain is open, and -1 marks a Begin while a
            // chain is already open.
            Assert.Equal(-2, cpp.TileNotificationTextAdd("early"));
            Assert.Equal(0, cpp.TileNotificationBegin("TileSquarePeekImageAndText02"));
            Assert.Equal(-1, cpp.TileNotificationBegin("TileSquareBlock"));
            Assert.Equal(0, cpp.TileNotificationTag("c1"));
            Assert.Equal(0, cpp.TileNotificationExpiry(86400));
            Assert.Equal(0, cpp.TileNotificationTextAdd("Head"));
            Assert.Equal(0, cpp.TileNotificationTextAdd("Body"));
            Assert.Equal(0, cpp.TileNotificationImageAdd(ms_install + "/Assets/y.png"));
            // End builds and sends the tile, so it also runs west of UTC for the expiry check.
            Assert.Equal(0, InNewYork(cpp.TileNotificationEnd));
            TileNotification tile = AppTile.Notifications[0];
            // Texts keep the order they were added in, and the image element is expected before
            // them even though it was added last.
            Assert.Contains("<image id=\"1\" src=\"Assets/y.png\" /><text id=\"1\">Head</text><text id=\"2\">Body</text>", tile.Content.GetXml());
            Assert.Equal(("c1", DateTimeOffset.FromUnixTimeSeconds(86400)), (tile.Tag, tile.ExpirationTime.Value));

            // -3 marks an unknown template and leaves no chain open, since the next Begin returns
            // 0 rather than -1.
            Assert.Equal(-3, cpp.TileNotificationBegin("NoSuchTemplate"));
            // A tile that is not pinned cannot be updated; the chain ends all the same.
            Assert.Equal(0, cpp.TileNotificationSecondaryBegin("TileSquareText04", "sec2"));
            Assert.Equal(-3, cpp.TileNotificationEnd());
            cpp.SecondaryTilePin("sec2", "S", "D", "", new string[0], "", "", "dark");
            Assert.Equal(0, cpp.TileNotificationSecondaryBegin("TileSquareText04", "sec2"));
            Assert.Equal(0, cpp.TileNotificationEnd());
            // This chain set no expiry, so the earlier chain's expiry must not carry over.
            Assert.Null(TileUpdateManager.CreateTileUpdaterForSecondaryTile("sec2").Notifications.Single().ExpirationTime);
            // With the chain already ended, a second End reports -2.
            Assert.Equal(-2, cpp.TileNotificationEnd());
            cpp.SecondaryTileDelete("sec2");
        }

        [Fact]
        public void TileNotificationRejectsBadJsonAndTooManyTexts()
        {
            var cpp = (CPPInterface)AppHost.Launch().Interface;

            // Unparsable JSON gives -1, more texts than the template has slots gives -2, and an
            // unknown template gives -3.
            Assert.Equal(-1, cpp.TileNotification("TileSquareBlock", "{\"text\":[", "t3", -1));
            Assert.Equal(-2, cpp.TileNotification("TileSquareText04", "{\"text\":[\"a\",\"b\"]}", "t3", -1));
            Assert.Equal(-3, cpp.TileNotification("NoSuchTemplate", "{\"text\":[\"a\"]}", "t3", -1));
        }
    }
}
