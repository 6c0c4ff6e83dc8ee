/*
 * Exercises the search, settings and share charms by raising their pane events by hand, then
 * checks what the app puts in each request and which engine calls, launches or popups follow.
 * Handlers that finish later, such as HTML file reads and deferred share requests, are awaited by
 * polling.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel.Search;
using Windows.Storage;
using Windows.System;
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Media;
using Xunit;

namespace WinMetroRunner.Tests
{
    public class CharmsTests
    {
        /// <summary>
        /// Polls every 20 ms for up to 10 seconds, then asserts the condition once more, so a
        /// timeout shows as a failed assertion rather than an exception.
        /// </summary>
        static void WaitFor(Func<bool> _done)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (!_done() && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }
            Assert.True(_done());
        }

        [Fact]
        public void SearchPaneGetsSuggestionsAndSubmitsQueriesUntilDisabled()
        {
            var engine = AppHost.Launch();
            SearchPane pane = SearchPane.GetForCurrentView();
            engine.Run("SearchEnable 12");
            foreach (string word in new[] { "apple", "apricot", "apex", "aphid", "apron", "april", "banana" })
            {
                engine.Run("SearchAddSuggestion " + word);
            }

            var ap = new SearchPaneSuggestionsRequestedEventArgs("AP");
            // Matching ignores case. AP finds the six ap words in the order added and skips
            // banana, and only the first five are offered, so april is left out.
            pane.SuggestionsRequested(pane, ap);
            var empty = new SearchPaneSuggestionsRequestedEventArgs("");
            // An empty query gets no suggestions at all, not the whole list.
            pane.SuggestionsRequested(pane, empty);
            pane.QuerySubmitted(pane, new SearchPaneQuerySubmittedEventArgs("apple"));
            engine.Run("SearchDisable");
            // Taken after SearchDisable, so the count shows whether the second query reaches the
            // engine; the handler may be gone, hence the null-conditional invoke.
            int calls = engine.Calls.Length;
            pane.QuerySubmitted?.Invoke(pane, new SearchPaneQuerySubmittedEventArgs("apex"));

            Assert.Equal(new[] { "apple", "apricot", "apex", "aphid", "apron" }, ap.Request.SearchSuggestionCollection.QuerySuggestions);
            Assert.Empty(empty.Request.SearchSuggestionCollection.QuerySuggestions);
            // The last call before the second query is still the callback for apple, carrying the
            // id given to SearchEnable.
            Assert.Equal("GMLCallback(12, 0, \"apple\")", engine.Calls[calls - 1]);
            Assert.Equal(calls, engine.Calls.Length);
        }

        [Fact]
        public void SettingsPaneListsEntriesThatCallBackLaunchAndOpenHtml()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;
            SettingsPane pane = SettingsPane.GetForCurrentView();
            string install = Package.Current.InstalledLocation.Path;
            // A fresh GUID makes the page text unique, so the popup found below can only be the
            // one showing this file.
            string html = "<html><body>Help " + Guid.NewGuid() + "</body></html>";
            File.WriteAllText(Path.Combine(install, "charms-help.html"), html);
            cpp.SettingsAddEntry("About", 5);
            cpp.SettingsAddURLEntry("Privacy", "http://example.com/privacy");
            cpp.SettingsAddHTMLEntry("help", "Help", Path.Combine(install, "charms-help.html"));
            cpp.SettingsAddHTMLEntry("gone", "Gone", Path.Combine(install, "charms-missing.html"));

            var args = new SettingsPaneCommandsRequestedEventArgs();
            pane.CommandsRequested(pane, args);
            var commands = args.Request.ApplicationCommands;
            // Popups already open are counted first, so that only the ones the commands open are
            // measured.
            int popups = VisualTreeHelper.GetOpenPopups(Window.Current).Count;
            // Off the UI thread an HTML entry's file read continues on the thread pool, beside the
            // next command, which takes the app's one flyout field; Gone fails at once, so it goes first.
            foreach (SettingsCommand cmd in commands.Reverse())
            {
                cmd.Invoked(cmd);
            }
            AppHost.WaitForCall(engine, "GMLCallback(5, 0, \"\")");
            WaitFor(() => Launcher.Launched.Contains(new Uri("http://example.com/privacy")));
            WaitFor(() => VisualTreeHelper.GetOpenPopups(Window.Current).Any(p => (p.Child as WebView)?.NavigatedString == html));
            Popup help = VisualTreeHelper.GetOpenPopups(Window.Current).Single(p => (p.Child as WebView)?.NavigatedString == html);
            // The pause gives any further popup time to appear before the count is taken.
            Thread.Sleep(200);
            int opened = VisualTreeHelper.GetOpenPopups(Window.Current).Count - popups;
            help.IsOpen = false;
            // Removing About affects only later requests; the commands already handed out still
            // list it.
            cpp.SettingsRemoveEntry("About");
            var after = new SettingsPaneCommandsRequestedEventArgs();
            pane.CommandsRequested(pane, after);

            Assert.Equal(new[] { "About", "Privacy", "Help", "Gone" }, commands.Select(c => c.Label));
            // The entry whose file is missing opens no popup, so only Help's is counted.
            Assert.Equal(1, opened);
            Assert.Equal(646, help.Width);
            Assert.True(help.IsLightDismissEnabled);
            Assert.Equal(new[] { "Privacy", "Help", "Gone" }, after.Request.ApplicationCommands.Select(c => c.Label));
        }

        [Fact]
        public void ShareRequestGetsTheLastSharedContentOrFails()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;
            DataTransferManager manager = DataTransferManager.GetForCurrentView();
            // Raises a share request and waits for its deferral to complete, because the handler
            // fills the request later.
            Func<DataRequest> share = () =>
            {
                var request = new DataRequest();
                manager.DataRequested(manager, new DataRequestedEventArgs(request));
                WaitFor(() => request.Deferral.IsCompleted);
                return request;
            };
            string file = Path.Combine(Package.Current.InstalledLocation.Path, "charms-share.txt");
            File.WriteAllText(file, "file");
            // The local folder may not exist yet, so it is created before the image is written.
            Directory.CreateDirectory(ApplicationData.Current.LocalFolder.Path);
            string image = Path.Combine(ApplicationData.Current.LocalFolder.Path, "charms-share.png");
            File.WriteAllBytes(image, new byte[] { 0x89, 0x50, 0x4E, 0x47 });

            // Each request gets only the content of the most recent Share call; before any Share
            // call, the request fails with a message.
            DataRequest none = share();
            cpp.ShareText("hi", "T", "D", true);
            DataRequest text = share();
            cpp.ShareURL("http://example.com/game", "U", "D", false);
            DataRequest url = share();
            cpp.ShareFile(file, "F", "D", false);
            DataRequest stored = share();
            cpp.ShareImage(image, "I", "D", false);
            DataRequest picture = share();

            Assert.Equal("No content available", none.FailureText);
            Assert.Equal(new[] { "hi", "T", "D" }, new[] { text.Data.Text, text.Data.Properties.Title, text.Data.Properties.Description });
            Assert.Equal(new Uri("http://example.com/game"), url.Data.Uri);
            Assert.Equal(file, stored.Data.StorageItems.Single().Path);
            Assert.Equal(image, picture.Data.StorageItems.Single().Path);
            Assert.NotNull(picture.Data.Bitmap);
            // An image share also sets a bitmap, and uses that same object as the thumbnail.
            Assert.Same(picture.Data.Bitmap, picture.Data.Properties.Thumbnail);
        }
    }
}
