// Stand-in for the Windows Runtime's application model, core window and display (not available
// off Windows): the package's install folder, launch and suspension, window events, the display's
// dpi and orientation.
using System;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        private static readonly Package ms_current = new Package();

        public static Package Current
        {
            get { return ms_current; }
        }

        /// <summary>
        /// The program's own folder: the build copies the app's files there.
        /// </summary>
        public StorageFolder InstalledLocation { get; } = new StorageFolder(AppContext.BaseDirectory);
    }

    public sealed class SuspendingDeferral
    {
        public bool IsCompleted { get; private set; }

        public void Complete()
        {
            IsCompleted = true;
        }
    }

    public sealed class SuspendingOperation
    {
        public SuspendingDeferral Deferral { get; } = new SuspendingDeferral();

        /// <summary>
        /// Every call returns the same deferral, so completing it once marks the suspension
        /// complete however many callers asked; on Windows each call gives a separate deferral, and
        /// suspension waits until every one is completed.
        /// </summary>
        public SuspendingDeferral GetDeferral()
        {
            return Deferral;
        }
    }

    public sealed class SuspendingEventArgs
    {
        public SuspendingOperation SuspendingOperation { get; } = new SuspendingOperation();
    }
}

namespace Windows.ApplicationModel.Activation
{
    public sealed class LaunchActivatedEventArgs
    {
        public LaunchActivatedEventArgs(string _arguments)
        {
            Arguments = _arguments;
        }

        public string Arguments { get; }
    }
}

namespace Windows.UI.Core
{
    public enum CoreWindowActivationState { CodeActivated, Deactivated, PointerActivated }

    public sealed class WindowSizeChangedEventArgs
    {
        public WindowSizeChangedEventArgs(Size _size)
        {
            Size = _size;
        }

        public Size Size { get; }
    }

    public sealed class VisibilityChangedEventArgs
    {
        public VisibilityChangedEventArgs(bool _visible)
        {
            Visible = _visible;
        }

        public bool Visible { get; }
    }

    public sealed class WindowActivatedEventArgs
    {
        public WindowActivatedEventArgs(CoreWindowActivationState _state)
        {
            WindowActivationState = _state;
        }

        public CoreWindowActivationState WindowActivationState { get; }
    }

    public sealed class CoreWindow
    {
        public TypedEventHandler<CoreWindow, WindowSizeChangedEventArgs> SizeChanged;
        public TypedEventHandler<CoreWindow, VisibilityChangedEventArgs> VisibilityChanged;
        public TypedEventHandler<CoreWindow, WindowActivatedEventArgs> Activated;
    }
}

namespace Windows.UI.Input
{
    public sealed class PointerVisualizationSettings
    {
        private static readonly PointerVisualizationSettings ms_settings = new PointerVisualizationSettings();

        public bool IsContactFeedbackEnabled { get; set; } = true;
        public bool IsBarrelButtonFeedbackEnabled { get; set; } = true;

        public static PointerVisualizationSettings GetForCurrentView()
        {
            return ms_settings;
        }
    }
}

namespace Windows.UI.Text
{
    public enum FontStyle { Normal, Oblique, Italic }
}

namespace Windows.Graphics.Display
{
    [Flags]
    public enum DisplayOrientations { None = 0, Landscape = 1, Portrait = 2, LandscapeFlipped = 4, PortraitFlipped = 8 }

    public delegate void DisplayPropertiesEventHandler(object sender);

    /// <summary>
    /// A 96 dpi landscape display; the system (or a test) changes dpi and orientation and raises
    /// the events.
    /// </summary>
    public static class DisplayProperties
    {
        /// <summary>
        /// The setter lets a test change dpi and orientation, and nothing here raises the change
        /// events; on Windows LogicalDpi and CurrentOrientation are read-only and follow the
        /// display.
        /// </summary>
        public static float LogicalDpi { get; set; }
        public static DisplayOrientations CurrentOrientation { get; set; }

        public static DisplayPropertiesEventHandler LogicalDpiChanged;
        public static DisplayPropertiesEventHandler OrientationChanged;

        static DisplayProperties()
        {
            Reset();
        }

        internal static void Reset()
        {
            LogicalDpi = 96.0f;
            CurrentOrientation = DisplayOrientations.Landscape;
            LogicalDpiChanged = null;
            OrientationChanged = null;
        }
    }
}
