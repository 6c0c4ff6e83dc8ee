using System;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.Storage;
using Windows.UI.ApplicationSettings;
using Windows.UI.Core;
using Windows.UI.Input;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Navigation;
using Windows.UI.Xaml.Shapes;
using Windows.Graphics.Display;
using Windows.UI.Xaml.Markup;
using WinMetroRunner;
using WinMetroRunner.WinMetroRunner_XamlTypeInfo;

// Die Vorlage für das Blank-Anwendungsformat ist unter http://go.microsoft.com/fwlink/?LinkId=234227 dokumentiert.

namespace WinMetroRunner
{
    /// <summary>
    /// Stellt das anwendungsspezifische Verhalten bereit, um Standardanwendungsklasse zu ergänzen.
    /// </summary>
    public sealed class App : Application, IComponentConnector, IXamlMetadataProvider
    {
        private MainPage m_mainPage;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        private bool _contentLoaded;

        /// <summary>
        /// Initialisiert das Singletonanwendungsobjekt.  Dies ist die erste Zeile von erstelltem Code
        /// und daher das logische Äquivalent von main() bzw. WinMain().
        /// </summary>
        public App()
        {
            this.InitializeComponent();
            this.Suspending += OnSuspending;
        }

        /// <summary>
        /// Wird aufgerufen, wenn die Anwendung durch den Endbenutzer normal gestartet wird.  Weitere Einstiegspunkte
        /// werden z. B. verwendet, wenn die Anwendung gestartet wird, um eine bestimmte Datei zu öffnen.
        /// </summary>
        /// <param name="args">Details über Startanforderung und -prozess.</param>
        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            
            // Fensterinhalt nur einfügen, wenn das Fenster noch nicht initialisiert ist.
            if (Window.Current.Content == null)
            {
                m_mainPage = new MainPage();
                Window.Current.Content = m_mainPage;
            
                // Sicherstellen, dass das aktuelle Fenster aktiv ist
                Window.Current.Activate();

                CoreWindow window = Window.Current.CoreWindow;

                MainPage.GetD3DBackground().Initialize(window, MainPage.GetSwapChainBackgroundPanel(), Windows.Graphics.Display.DisplayProperties.LogicalDpi);
                PointerVisualizationSettings pointerVisualizationSettings = PointerVisualizationSettings.GetForCurrentView();
                pointerVisualizationSettings.IsContactFeedbackEnabled = false;
                pointerVisualizationSettings.IsBarrelButtonFeedbackEnabled = false;

                window.SizeChanged += OnSizeChanged;
                window.VisibilityChanged += OnVisibilityChanged;
                window.Activated += window_Activated;

                Windows.Graphics.Display.DisplayProperties.LogicalDpiChanged += OnDPIChanged;
                Windows.Graphics.Display.DisplayProperties.OrientationChanged += OnOrientationChanged;

                CompositionTarget.Rendering += OnRendering;
            }

            string sActivationArgs = args.Arguments;
            if (sActivationArgs.Length > 0)
            {
                char[] delimiterChars = { '&' };
                string[] arrParams = sActivationArgs.Split(delimiterChars);
                MainPage.GetD3DBackground().SetLaunchParams(arrParams);
            }
            Window.Current.Activate();
        }

        private void window_Activated(CoreWindow sender, WindowActivatedEventArgs args)
        {
            bool bAppPaused = (args.WindowActivationState == CoreWindowActivationState.Deactivated);
            MainPage.GetD3DBackground().SetAppPaused(bAppPaused);
        }

        /// <summary>
        /// Wird aufgerufen, wenn die Ausführung der Anwendung angehalten wird.  Der Anwendungszustand wird gespeichert,
        /// ohne zu wissen, ob die Anwendung beendet oder fortgesetzt wird, und die Speicherinhalte bleiben dabei unverändert.
        /// </summary>
        /// <param name="sender">Die Quelle der Anhalteanforderung.</param>
        /// <param name="e">Details zur Anhalteanforderung.</param>
        private void OnSuspending(object sender, SuspendingEventArgs e)
        {
            var deferral = e.SuspendingOperation.GetDeferral();

            deferral.Complete();
        }

        private void OnRendering(object sender, object e)
        {
            if (MainPage.GetD3DBackground() != null)
            {
                MainPage.GetD3DBackground().Draw();
            }
        }

        private void OnSizeChanged(CoreWindow window, WindowSizeChangedEventArgs args)
        {
            if (MainPage.GetD3DBackground() != null)
            {
                MainPage.GetD3DBackground().UpdateForWindowSizeChange();
            }
        }

        private void OnVisibilityChanged(CoreWindow window, VisibilityChangedEventArgs args)
        {
            MainPage.GetD3DBackground().SetAppPaused(!args.Visible);
        }

        private void OnDPIChanged(object sender)
        {
            if (MainPage.GetD3DBackground() != null)
            {
                MainPage.GetD3DBackground().SetDpi(Windows.Graphics.Display.DisplayProperties.LogicalDpi);
            }
        }

        private void OnOrientationChanged(object sender)
        {
            MainPage.OrientationChanged(Windows.Graphics.Display.DisplayProperties.CurrentOrientation);
        }

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;

            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("ms-appx:///App.xaml"));
        }

        /// <summary>
        /// Connect()
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.UI.Xaml.Build.Tasks"," 4.0.0.0")]
        public void Connect(int connectionId, object target)
        {
            _contentLoaded = true;
        }

        private WinMetroRunner_XamlTypeInfo.XamlTypeInfoProvider _provider;

        public IXamlType GetXamlType(Type type)
        {
            if (_provider == null)
                _provider = new WinMetroRunner_XamlTypeInfo.XamlTypeInfoProvider();

            return _provider.GetXamlTypeByType(type);
        }

        public IXamlType GetXamlType(string fullName)
        {
            if (_provider == null)
                _provider = new WinMetroRunner_XamlTypeInfo.XamlTypeInfoProvider();

            return _provider.GetXamlTypeByName(fullName);
        }

        public XmlnsDefinition[] GetXmlnsDefinitions()
        {
            return new XmlnsDefinition[0];
        }
    }
}
