// Stand-in for the Windows 8 charms and system dialogs (search, settings, share, popups,
// launcher), not available off Windows: each pane belongs to the current window's view; the
// system's requests are raised through the public event fields, and what the app hands back is
// kept.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using Windows.UI.Xaml;

namespace Windows.UI.Xaml
{
    /// <summary>
    /// One instance of T for each window: the view's own pane.
    /// </summary>
    internal static class ForCurrentView<T> where T : new()
    {
        private static Window ms_window;
        private static T ms_instance;

        public static T Get()
        {
            // Only the last window's instance is kept. Asking from one window, then another, then
            // the first again gives a new object without its handlers, whereas Windows keeps one
            // per view.
            if (ms_window != Window.Current)
            {
                ms_window = Window.Current;
                ms_instance = new T();
            }
            return ms_instance;
        }
    }
}

namespace Windows.UI.Popups
{
    public delegate void UICommandInvokedHandler(IUICommand command);

    public interface IUICommand
    {
        object Id { get; set; }
        string Label { get; set; }
        UICommandInvokedHandler Invoked { get; set; }
    }

    public sealed class UICommand : IUICommand
    {
        public UICommand(string _label)
        {
            Label = _label;
        }

        public object Id { get; set; }
        public string Label { get; set; }
        public UICommandInvokedHandler Invoked { get; set; }
    }

    /// <summary>
    /// Showing the dialog prints its text; with no commands of its own it is closed with Close.
    /// </summary>
    public sealed class MessageDialog
    {
        private static readonly List<MessageDialog> ms_shown = new List<MessageDialog>();

        public MessageDialog(string _content)
        {
            Content = _content;
        }

        public string Content { get; }

        public static IReadOnlyList<MessageDialog> Shown
        {
            get { return ms_shown; }
        }

        public IAsyncOperation<IUICommand> ShowAsync()
        {
            ms_shown.Add(this);
            Console.WriteLine("MessageDialog: " + Content);
            IUICommand close = new UICommand("Close");
            // The dialog completes at once with a new Close command and nothing waits for the
            // user, whereas Windows completes it only when the user dismisses the dialog.
            return AsyncInfo.Run(token => Task.FromResult(close));
        }
    }
}

namespace Windows.UI.ApplicationSettings
{
    public sealed class SettingsCommand : IUICommand
    {
        public SettingsCommand(object _settingsCommandId, string _label, UICommandInvokedHandler _handler)
        {
            Id = _settingsCommandId;
            Label = _label;
            Invoked = _handler;
        }

        public object Id { get; set; }
        public string Label { get; set; }
        public UICommandInvokedHandler Invoked { get; set; }
    }

    public sealed class SettingsPaneCommandsRequest
    {
        public IList<SettingsCommand> ApplicationCommands { get; } = new List<SettingsCommand>();
    }

    public sealed class SettingsPaneCommandsRequestedEventArgs
    {
        public SettingsPaneCommandsRequest Request { get; } = new SettingsPaneCommandsRequest();
    }

    public sealed class SettingsPane
    {
        public TypedEventHandler<SettingsPane, SettingsPaneCommandsRequestedEventArgs> CommandsRequested;

        public static SettingsPane GetForCurrentView()
        {
            return ForCurrentView<SettingsPane>.Get();
        }
    }
}

namespace Windows.ApplicationModel.Search
{
    public sealed class SearchSuggestionCollection
    {
        private readonly List<string> m_suggestions = new List<string>();

        public uint Size
        {
            get { return (uint)m_suggestions.Count; }
        }

        public IReadOnlyList<string> QuerySuggestions
        {
            get { return m_suggestions; }
        }

        public void AppendQuerySuggestion(string _text)
        {
            m_suggestions.Add(_text);
        }
    }

    public sealed class SearchPaneSuggestionsRequest
    {
        public SearchSuggestionCollection SearchSuggestionCollection { get; } = new SearchSuggestionCollection();
    }

    public sealed class SearchPaneSuggestionsRequestedEventArgs
    {
        public SearchPaneSuggestionsRequestedEventArgs(string _queryText)
        {
            QueryText = _queryText;
        }

        public string QueryText { get; }
        public SearchPaneSuggestionsRequest Request { get; } = new SearchPaneSuggestionsRequest();
    }

    public sealed class SearchPaneQuerySubmittedEventArgs
    {
        public SearchPaneQuerySubmittedEventArgs(string _queryText)
        {
            QueryText = _queryText;
        }

        public string QueryText { get; }
    }

    public sealed class SearchPane
    {
        public TypedEventHandler<SearchPane, SearchPaneQuerySubmittedEventArgs> QuerySubmitted;
        public TypedEventHandler<SearchPane, SearchPaneSuggestionsRequestedEventArgs> SuggestionsRequested;

        public static SearchPane GetForCurrentView()
        {
            return ForCurrentView<SearchPane>.Get();
        }
    }
}

namespace Windows.ApplicationModel.DataTransfer
{
    public sealed class DataPackagePropertySet : Dictionary<string, object>
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public RandomAccessStreamReference Thumbnail { get; set; }
    }

    /// <summary>
    /// Keeps what is set, for the share target to read.
    /// </summary>
    public sealed class DataPackage
    {
        public DataPackagePropertySet Properties { get; } = new DataPackagePropertySet();
        public string Text { get; private set; }
        public Uri Uri { get; private set; }
        public IReadOnlyList<IStorageItem> StorageItems { get; private set; }
        public RandomAccessStreamReference Bitmap { get; private set; }

        public void SetText(string _value)
        {
            Text = _value;
        }

        public void SetUri(Uri _value)
        {
            Uri = _value;
        }

        public void SetStorageItems(IEnumerable<IStorageItem> _value)
        {
            StorageItems = new List<IStorageItem>(_value);
        }

        public void SetBitmap(RandomAccessStreamReference _value)
        {
            Bitmap = _value;
        }
    }

    public sealed class DataRequestDeferral
    {
        public bool IsCompleted { get; private set; }

        public void Complete()
        {
            IsCompleted = true;
        }
    }

    public sealed class DataRequest
    {
        public DataPackage Data { get; set; }
        public string FailureText { get; private set; }
        public DataRequestDeferral Deferral { get; } = new DataRequestDeferral();

        public DataRequestDeferral GetDeferral()
        {
            return Deferral;
        }

        public void FailWithDisplayText(string _value)
        {
            FailureText = _value;
        }
    }

    public sealed class DataRequestedEventArgs
    {
        public DataRequestedEventArgs(DataRequest _request)
        {
            Request = _request;
        }

        public DataRequest Request { get; }
    }

    public sealed class DataTransferManager
    {
        public TypedEventHandler<DataTransferManager, DataRequestedEventArgs> DataRequested;

        public static DataTransferManager GetForCurrentView()
        {
            return ForCurrentView<DataTransferManager>.Get();
        }

        /// <summary>
        /// Opening the share pane asks the app for its data.
        /// </summary>
        public static void ShowShareUI()
        {
            DataTransferManager manager = GetForCurrentView();
            // The request the handler fills is not kept anywhere, so no share target receives it,
            // whereas Windows opens the share pane with that data.
            manager.DataRequested?.Invoke(manager, new DataRequestedEventArgs(new DataRequest()));
        }
    }
}

namespace Windows.ApplicationModel.DataTransfer.ShareTarget
{
    public sealed class ShareOperation
    {
    }
}

namespace Windows.System
{
    /// <summary>
    /// No browser or handler app here: the launcher keeps the URIs it was asked to launch and
    /// launches those with a scheme.
    /// </summary>
    public static class Launcher
    {
        private static readonly List<Uri> ms_launched = new List<Uri>();

        public static IReadOnlyList<Uri> Launched
        {
            get { return ms_launched; }
        }

        public static IAsyncOperation<bool> LaunchUriAsync(Uri _uri)
        {
            // Any absolute URI answers true though nothing is opened, whereas Windows answers
            // whether an app was started for it.
            bool launched = _uri.IsAbsoluteUri;
            if (launched)
            {
                ms_launched.Add(_uri);
            }
            // The answer comes later, off the caller's thread, as a real launch's does.
            return AsyncInfo.Run(token => Task.Delay(1).ContinueWith(t => launched, TaskScheduler.Default));
        }
    }
}

namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        public static IReadOnlyList<string> Languages
        {
            // Only the name of the current UI culture is given, whereas Windows gives the user's
            // whole ordered list of preferred languages.
            get { return new[] { global::System.Globalization.CultureInfo.CurrentUICulture.Name }; }
        }
    }
}
