// Stand-in for the Windows Runtime XAML framework (Windows.UI.Xaml), which does not exist off
// Windows: the element tree, properties and events that the app uses. No layout or drawing.
using System;
using System.Collections.Generic;
using System.Threading;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Markup;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml
{
    /// <summary>
    /// Imitates the XAML classes the app touches as plain objects. Properties are ordinary members
    /// or a per-object dictionary, events are public delegate fields, and nothing is laid out or
    /// drawn. Application.Start runs a single-threaded loop until Exit: it runs posted
    /// continuations, raises CompositionTarget.Rendering, runs continuations again and sleeps 16
    /// ms. Launch resets the static window, the Rendering handler and the display state before it
    /// calls the app's callback and OnLaunched. Opening a popup adds it to a shared list, which
    /// VisualTreeHelper reads.
    /// </summary>
    public enum Visibility { Visible, Collapsed }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public class RoutedEventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public delegate void WindowSizeChangedEventHandler(object sender, WindowSizeChangedEventArgs e);
    public delegate void SuspendingEventHandler(object sender, SuspendingEventArgs e);
    public delegate void ApplicationInitializationCallback(ApplicationInitializationCallbackParams p);

    public sealed class ApplicationInitializationCallbackParams
    {
    }

    public sealed class DependencyProperty
    {
        internal DependencyProperty(string _name)
        {
            Name = _name;
        }

        internal string Name { get; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> m_values = new Dictionary<DependencyProperty, object>();

        public void SetValue(DependencyProperty _property, object _value)
        {
            m_values[_property] = _value;
        }

        public object GetValue(DependencyProperty _property)
        {
            object value;
            // A property that was never set gives null here, whereas the real GetValue gives the
            // property's default value.
            m_values.TryGetValue(_property, out value);
            return value;
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        private readonly Dictionary<string, object> m_names = new Dictionary<string, object>();

        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public string Name { get; set; }
        public object Tag { get; set; }
        public Style Style { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }

        /// <summary>
        /// These are public delegate fields rather than events, so any code can invoke or replace
        /// them. XamlLoader combines markup handlers into them.
        /// </summary>
        public RoutedEventHandler Loaded;
        public RoutedEventHandler Unloaded;

        /// <summary>
        /// Only names that XamlLoader registered on this very element are found, whereas the real
        /// FindName searches the element's whole XAML name scope.
        /// </summary>
        public object FindName(string _name)
        {
            object element;
            m_names.TryGetValue(_name, out element);
            return element;
        }

        internal void RegisterName(string _name, object _element)
        {
            m_names[_name] = _element;
        }
    }

    public sealed class Setter
    {
        public string Property { get; set; }
        public string Value { get; set; }
    }

    public sealed class Style : DependencyObject
    {
        public string TargetType { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public class ResourceDictionary : DependencyObject
    {
        private readonly Dictionary<object, object> m_items = new Dictionary<object, object>();
        private Uri m_source;

        public IList<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public Uri Source
        {
            get { return m_source; }
            set
            {
                m_source = value;
                XamlLoader.Load(this, value);
            }
        }

        public object this[object _key]
        {
            get
            {
                object item;
                m_items.TryGetValue(_key, out item);
                return item;
            }
            set { m_items[_key] = value; }
        }

        public void Add(object _key, object _value)
        {
            m_items.Add(_key, _value);
        }
    }

    public sealed class Window
    {
        private bool m_loaded;

        public static Window Current { get; internal set; } = new Window();

        public UIElement Content { get; set; }
        public CoreWindow CoreWindow { get; } = new CoreWindow();
        /// <summary>
        /// The bounds stay 1366 by 768 until Resize is called, whereas the real bounds follow the
        /// actual window.
        /// </summary>
        public Rect Bounds { get; private set; } = new Rect(0, 0, 1366, 768);

        public WindowSizeChangedEventHandler SizeChanged;

        /// <summary>
        /// The first activation with content puts the content in the tree: it gets Loaded.
        /// </summary>
        public void Activate()
        {
            FrameworkElement content = Content as FrameworkElement;
            if (!m_loaded && content != null)
            {
                m_loaded = true;
                content.Loaded?.Invoke(content, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The system resizing the window: the core window and the XAML window both report it.
        /// </summary>
        public void Resize(double _width, double _height)
        {
            Bounds = new Rect(0, 0, _width, _height);
            WindowSizeChangedEventArgs args = new WindowSizeChangedEventArgs(new Size(_width, _height));
            CoreWindow.SizeChanged?.Invoke(CoreWindow, args);
            SizeChanged?.Invoke(this, args);
        }
    }

    public class Application
    {
        private volatile bool m_exitRequested;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public SuspendingEventHandler Suspending;

        protected virtual void OnLaunched(LaunchActivatedEventArgs args)
        {
        }

        public void Exit()
        {
            // Exit only sets a flag here. Start's loop sees it after the current frame and
            // returns, rather than the process being terminated.
            m_exitRequested = true;
        }

        public static void LoadComponent(object _component, Uri _resourceLocator)
        {
            XamlLoader.Load(_component, _resourceLocator);
        }

        /// <summary>
        /// A fresh view and window, the application made by the callback, and its launch with the
        /// given arguments: what Start does before it runs frames.
        /// </summary>
        public static Application Launch(ApplicationInitializationCallback _callback, string _arguments)
        {
            Window.Current = new Window();
            CompositionTarget.Rendering = null;
            DisplayProperties.Reset();
            _callback(new ApplicationInitializationCallbackParams());
            Current.OnLaunched(new LaunchActivatedEventArgs(_arguments));
            return Current;
        }

        /// <summary>
        /// Launches with the command line's argument, then renders frames, about 60 a second,
        /// running await continuations between them, until Exit.
        /// </summary>
        public static void Start(ApplicationInitializationCallback _callback)
        {
            string[] args = Environment.GetCommandLineArgs();
            FrameSynchronizationContext context = new FrameSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);

            Application app = Launch(_callback, args.Length > 1 ? args[1] : String.Empty);
            while (!app.m_exitRequested)
            {
                context.RunPending();
                CompositionTarget.Rendering?.Invoke(null, null);
                context.RunPending();
                Thread.Sleep(16);
            }
        }

        private sealed class FrameSynchronizationContext : SynchronizationContext
        {
            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> m_pending = new Queue<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback _callback, object _state)
            {
                lock (m_pending)
                {
                    m_pending.Enqueue(new KeyValuePair<SendOrPostCallback, object>(_callback, _state));
                }
            }

            public void RunPending()
            {
                while (true)
                {
                    KeyValuePair<SendOrPostCallback, object> work;
                    lock (m_pending)
                    {
                        if (m_pending.Count == 0)
                        {
                            return;
                        }
                        work = m_pending.Dequeue();
                    }
                    work.Key(work.Value);
                }
            }
        }
    }
}

namespace Windows.UI.Xaml.Automation
{
    public static class AutomationProperties
    {
        public static readonly DependencyProperty NameProperty = new DependencyProperty("AutomationProperties.Name");

        public static string GetName(DependencyObject _element)
        {
            return _element.GetValue(NameProperty) as string;
        }
    }
}

namespace Windows.UI.Xaml.Controls
{
    using Windows.UI.Xaml.Navigation;

    public class Control : FrameworkElement
    {
        public double FontSize { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public RoutedEventHandler Click;
    }

    public class AppBar : ContentControl
    {
    }

    public sealed class ToolTip : ContentControl
    {
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = new DependencyProperty("ToolTipService.ToolTip");

        public static void SetToolTip(DependencyObject _element, object _value)
        {
            _element.SetValue(ToolTipProperty, _value);
        }

        public static object GetToolTip(DependencyObject _element)
        {
            return _element.GetValue(ToolTipProperty);
        }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Page : UserControl
    {
        public AppBar BottomAppBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }
    }

    public class Panel : FrameworkElement
    {
        public IList<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class SwapChainBackgroundPanel : Grid
    {
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty("Canvas.Left");
        public static readonly DependencyProperty TopProperty = new DependencyProperty("Canvas.Top");
    }

    public sealed class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = String.Empty;
        public double FontSize { get; set; }
        public Windows.UI.Text.FontStyle FontStyle { get; set; }
    }

    public sealed class TextBox : Control
    {
        public string Text { get; set; } = String.Empty;
    }

    public sealed class WebView : FrameworkElement
    {
        /// <summary>
        /// The document last given to NavigateToString.
        /// </summary>
        public string NavigatedString { get; private set; }

        public void NavigateToString(string _text)
        {
            NavigatedString = _text;
        }
    }
}

namespace Windows.UI.Xaml.Controls.Primitives
{
    public sealed class Popup : FrameworkElement
    {
        internal static readonly List<Popup> ms_open = new List<Popup>();
        private bool m_isOpen;

        public UIElement Child { get; set; }
        public bool IsLightDismissEnabled { get; set; }

        public bool IsOpen
        {
            get { return m_isOpen; }
            set
            {
                m_isOpen = value;
                lock (ms_open)
                {
                    ms_open.Remove(this);
                    if (value)
                    {
                        ms_open.Add(this);
                    }
                }
            }
        }
    }
}

namespace Windows.UI.Xaml.Media
{
    public class Transform : DependencyObject
    {
    }

    public struct Matrix
    {
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }

        public static Matrix Identity
        {
            get { return new Matrix { M11 = 1, M22 = 1 }; }
        }
    }

    public sealed class MatrixTransform : Transform
    {
        public Matrix Matrix { get; set; }
    }

    public static class VisualTreeHelper
    {
        /// <summary>
        /// The popups that are open, over any window (there is one).
        /// </summary>
        public static IReadOnlyList<Popup> GetOpenPopups(Window _window)
        {
            lock (Popup.ms_open)
            {
                return Popup.ms_open.ToArray();
            }
        }
    }

    public static class CompositionTarget
    {
        /// <summary>
        /// This is a field rather than a static event, so Launch can drop every handler by
        /// assigning null.
        /// </summary>
        public static EventHandler<object> Rendering;
    }
}

namespace Windows.UI.Xaml.Markup
{
    public interface IComponentConnector
    {
        void Connect(int connectionId, object target);
    }

    public interface IXamlType
    {
        string FullName { get; }
        Type UnderlyingType { get; }
        object ActivateInstance();
    }

    public struct XmlnsDefinition
    {
        public string XmlNamespace;
        public string Namespace;
    }

    public interface IXamlMetadataProvider
    {
        IXamlType GetXamlType(Type type);
        IXamlType GetXamlType(string fullName);
        XmlnsDefinition[] GetXmlnsDefinitions();
    }
}

namespace Windows.UI.Xaml.Navigation
{
    public sealed class NavigationEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Data
{
    public enum BindingMode { OneWay, OneTime, TwoWay }
}

namespace Windows.UI.Xaml.Input
{
    public sealed class TappedRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Windows.UI.Xaml.Media.Animation
{
    public sealed class Storyboard
    {
    }
}

namespace Windows.UI.Xaml.Shapes
{
    public sealed class Rectangle : FrameworkElement
    {
    }
}
