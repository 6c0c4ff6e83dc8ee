/*
 * Hosts a native game engine in a XAML page and connects it to the platform. The constructor
 * builds the Direct3D background and the native interface, links them to each other, starts the
 * accelerometer and an audio task, and subscribes to settings, share and window-size events.
 * Native code calls the static members through the single `ms_page` instance to show dialogs, run
 * HTTP requests and manage up to five ad slots. Answers go back through `SetResult`,
 * `SetLoginResult` and `SetHttpResult` on the background, tagged with the id the engine supplied.
 */
namespace WinMetroRunner
{
    using System;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Text;
    using System.Threading.Tasks;
    using System.Net.Http;
    using Microsoft.Advertising.WinRT.UI;
    using WinMetroRunnerAppComponent;
    using Windows.ApplicationModel.DataTransfer;
    using Windows.ApplicationModel.Search;
    using Windows.Devices.Sensors;
    using Windows.Graphics.Display;
    using Windows.System;
    using Windows.UI.ApplicationSettings;
    using Windows.UI.Core;
    using Windows.UI.Xaml;
    using Windows.UI.Xaml.Controls;
    using Windows.UI.Xaml.Media;

    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Orientation codes are separate bits, so the two combined codes below are masks: PORTRAIT
        /// is 4 + 8 = 12 and LANDSCAPE is 1 + 2 = 3.
        /// </summary>
        const int EVDAREN_ORIENTATION_LANDSCAPE_RIGHT  =     1;
        const int EVDAREN_ORIENTATION_LANDSCAPE_LEFT   =     2;
        const int EVDAREN_ORIENTATION_PORTRAIT_CORRECT =     4;
        const int EVDAREN_ORIENTATION_PORTRAIT_UPSIDE_DOWN = 8;
        const int EVDAREN_ORIENTATION_PORTRAIT = EVDAREN_ORIENTATION_PORTRAIT_CORRECT +
                EVDAREN_ORIENTATION_PORTRAIT_UPSIDE_DOWN;
        const int EVDAREN_ORIENTATION_LANDSCAPE = EVDAREN_ORIENTATION_LANDSCAPE_RIGHT +
                EVDAREN_ORIENTATION_LANDSCAPE_LEFT;
        /// <summary>
        /// Smallest report interval asked of the accelerometer, in milliseconds.
        /// </summary>
        const int MIN_ACCEL_PERIOD = 16;

        /// <summary>
        /// Ad type codes as the engine passes them; GetRawAdWidth and GetRawAdHeight map each code
        /// to a pixel size.
        /// </summary>
        const int W8_AD_TYPE_160_CLICK_TO_FULLSCREEN_IMAGE = 0;
        const int W8_AD_TYPE_160_CLICK_TO_FULLSCREEN_VIDEO = 1;
        const int W8_AD_TYPE_160_IMAGE_AD = 2;
        const int W8_AD_TYPE_250_IMAGE_PLUS_TEXT_AD = 3;
        const int W8_AD_TYPE_250_TEXT_AD = 4;
        const int W8_AD_TYPE_250_IMAGE_AD_CLICK_TO_FULLSCREEN = 5;
        const int W8_AD_TYPE_250_IMAGE_AD_WITH_HOTSPOTS = 6;
        const int W8_AD_TYPE_250_IMAGE_AD_PLUS_TEXT = 7;
        const int W8_AD_TYPE_292_IMAGE_AD_PLUS_TEXT = 8;
        const int W8_AD_TYPE_300_CLICK_TO_FULLSCREEN_IMAGE = 9;
        const int W8_AD_TYPE_300_CLICK_TO_FULLSCREEN_VIDEO = 10;
        const int W8_AD_TYPE_300_IMAGE_PLUS_TEXT_AD = 11;
        const int W8_AD_TYPE_300_IMAGE_AD_WITH_HOTSPOTS = 12;
        const int W8_AD_TYPE_500_IMAGE_PLUS_TEXT_AD = 13;
        const int W8_AD_TYPE_728_CLICK_TO_FULLSCREEN_IMAGE = 14;
        const int W8_AD_TYPE_728_CLICK_TO_FULLSCREEN_VIDEO = 15;
        const int W8_AD_TYPE_728_IMAGE_AD = 16;

        /// <summary>
        /// Number of ad slots; every public ad method rejects indexes outside 0 to MAX_ADS - 1.
        /// </summary>
        const int MAX_ADS = 5;

        /// <summary>
        /// Id of the dialog now on screen. Only one id is kept, so opening another dialog before
        /// the first is answered makes either answer report the newer id.
        /// </summary>
        public int DialogID { get; set; }
        
        /// <summary>
        /// One AdInfo per ad slot, all created by InitAds in the constructor.
        /// </summary>
        private AdInfo[] m_ads;

        /// <summary>
        /// Latest accelerometer reading, clamped to -1.0..1.0 on each axis. The values stay 0.0
        /// when the device has no accelerometer.
        /// </summary>
        public static double ms_accelX = 0.0;
        public static double ms_accelY = 0.0;
        public static double ms_accelZ = 0.0;

        public const string MissingTitleError = "A title is required for sharing content.";

        private DataTransferManager m_dataTransferManager;
        private Direct3DBackground m_d3dBackground;
        private CPPInterface m_interface;

        /// <summary>
        /// Static, so the audio interface and its task belong to the process rather than to a page
        /// instance.
        /// </summary>
        private static AudioInterface m_AudioInterface;
        private static Task m_AudioTask;
        /// <summary>
        /// The page that every static entry point works through; it is set in the constructor, so
        /// those methods need a constructed page.
        /// </summary>
        public static MainPage ms_page;

        public Accelerometer ms_accel;

        public MainPage()
        {
            // InitializeComponent must run first so the XAML elements such as DXSwapChainPanel
            // exist before anything else uses them.
            this.InitializeComponent();
            ms_page = this;

            // The background and the interface refer to each other: the interface gets the page
            // and the background, and the background then gets the interface.
            m_d3dBackground = new Direct3DBackground();
            m_interface = new CPPInterface(this, m_d3dBackground);
            m_d3dBackground.SetCPPInterface(m_interface);
            InitAds();

            // GetDefault returns null when there is no accelerometer, so the sensor setup is
            // skipped in that case.
            ms_accel = Accelerometer.GetDefault();
            if (ms_accel != null)
            {
                // Takes the larger of the two values: a sensor minimum of 8 gives 16 ms, and a
                // minimum of 20 gives 20 ms.
                ms_accel.ReportInterval = Math.Max(ms_accel.MinimumReportInterval, MIN_ACCEL_PERIOD);
                ms_accel.ReadingChanged += ms_accel_CurrentValueChanged;
            }
            SettingsPane.GetForCurrentView().CommandsRequested += MainPage_CommandsRequested;
            SpawnAudioThread();

            // The size and share handlers are attached when the page loads and detached when it
            // unloads, because they are tied to the current window and view.
            Loaded += StartLayoutUpdates;
            Unloaded += StopLayoutUpdates;
        }

        public void StartLayoutUpdates(Object sender, RoutedEventArgs e)
        {
            Window.Current.SizeChanged += new WindowSizeChangedEventHandler(WindowSizeChanged);

            // This field is kept so StopLayoutUpdates can unsubscribe from the same manager, which
            // means Unloaded has to follow Loaded.
            m_dataTransferManager = DataTransferManager.GetForCurrentView();
            m_dataTransferManager.DataRequested += OnDataRequested;
        }

        public void StopLayoutUpdates(Object sender, RoutedEventArgs e)
        {
            Window.Current.SizeChanged -= WindowSizeChanged;
            m_dataTransferManager.DataRequested -= OnDataRequested;
        }

        /// <summary>
        /// The native interface fills the share request; async void lets the event return while the
        /// await is still pending.
        /// </summary>
        async void OnDataRequested(DataTransferManager sender, DataRequestedEventArgs e)
        {
            await m_interface.GetShareContent(e.Request);
        }

        void MainPage_CommandsRequested(SettingsPane sender, SettingsPaneCommandsRequestedEventArgs args)
        {
            m_interface.PopulateSettings(sender, args);
        }

        /// <summary>
        /// Each call adds another subscription, so calls need to be paired with DisableSearch or
        /// each event will reach the engine more than once.
        /// </summary>
        public void EnableSearch()
        {
            SearchPane.GetForCurrentView().QuerySubmitted += QuerySubmitted;
            SearchPane.GetForCurrentView().SuggestionsRequested += SuggestionsRequested;
        }

        public void DisableSearch()
        {
            SearchPane.GetForCurrentView().QuerySubmitted -= QuerySubmitted;
            SearchPane.GetForCurrentView().SuggestionsRequested -= SuggestionsRequested;
        }


        void SuggestionsRequested(SearchPane _searchPane, SearchPaneSuggestionsRequestedEventArgs _arg)
        {
            m_interface.SuggestionsRequested(_searchPane, _arg);
        }

        void QuerySubmitted(SearchPane _searchPane, SearchPaneQuerySubmittedEventArgs _arg)
        {
            m_interface.QuerySubmitted(_searchPane, _arg);
        }

        /// <summary>
        /// Passes window resizes, including snapped-view changes, to the native interface.
        /// </summary>
        void WindowSizeChanged(Object sender, WindowSizeChangedEventArgs e)
        {
            m_interface.SnapEvent(e);
        }

        /// <summary>
        /// Stores the raw reading, then clamps each axis on its own: a reading of (1.4, -2.0, 0.3)
        /// becomes (1.0, -1.0, 0.3).
        /// </summary>
        private void ms_accel_CurrentValueChanged(Object sender, AccelerometerReadingChangedEventArgs e)
        {
            ms_accelX = e.Reading.AccelerationX;
            ms_accelY = e.Reading.AccelerationY;
            ms_accelZ = e.Reading.AccelerationZ;

            if(ms_accelX < -1.0)
            {
                ms_accelX = -1.0;
            }
            if(ms_accelY < -1.0)
            {
                ms_accelY = -1.0;
            }
            if(ms_accelZ < -1.0)
            {
                ms_accelZ = -1.0;
            }
            if(ms_accelX > 1.0)
            {
                ms_accelX = 1.0;
            }
            if(ms_accelY > 1.0)
            {
                ms_accelY = 1.0;
            }
            if(ms_accelZ > 1.0)
            {
                ms_accelZ = 1.0;
            }
        }

        /// <summary>
        /// Maps the platform orientation to the engine's bit codes. Any value without a case, such
        /// as a combination of flags, falls back to PORTRAIT_CORRECT, and None is treated as
        /// landscape left.
        /// </summary>
        static int TranslateOrientation(DisplayOrientations _orientation)
        {
            switch (_orientation)
            {
            case DisplayOrientations.None:
                return EVDAREN_ORIENTATION_LANDSCAPE_LEFT;
            case DisplayOrientations.Landscape:
                return EVDAREN_ORIENTATION_LANDSCAPE_LEFT;	// Windows reports inverted landscape
            case DisplayOrientations.LandscapeFlipped:
                return EVDAREN_ORIENTATION_LANDSCAPE_RIGHT;
            case DisplayOrientations.Portrait:
                return EVDAREN_ORIENTATION_PORTRAIT_CORRECT;
            case DisplayOrientations.PortraitFlipped:
                return EVDAREN_ORIENTATION_PORTRAIT_UPSIDE_DOWN;
            }
            return EVDAREN_ORIENTATION_PORTRAIT_CORRECT;
        }

        /// <summary>
        /// Called without a page reference, so it goes through ms_page. It refreshes the
        /// background's size before setting the new orientation.
        /// </summary>
        public static void OrientationChanged(DisplayOrientations _orientation)
        {
            ms_page.m_d3dBackground.UpdateForWindowSizeChange();
            ms_page.m_d3dBackground.SetOrientation(TranslateOrientation(_orientation));
        }

        /// <summary>
        /// new Task followed by Start schedules AudioUpdateFunc on the thread pool, and
        /// ThreadFunction then runs there apart from the UI thread.
        /// </summary>
        private static void SpawnAudioThread()
        {
            m_AudioInterface = new AudioInterface();
            m_AudioTask = new Task(AudioUpdateFunc);
            m_AudioTask.Start();
        }

        private static void AudioUpdateFunc()
        {
            m_AudioInterface.ThreadFunction();
        }

        /// <summary>
        /// Returns the swap-chain panel declared in the page's XAML. Ad containers are added to
        /// this panel as well.
        /// </summary>
        public static SwapChainBackgroundPanel GetSwapChainBackgroundPanel()
        {
            return ms_page.DXSwapChainPanel;
        }

        protected override void OnNavigatedTo(Windows.UI.Xaml.Navigation.NavigationEventArgs e)
        {
        }

        public static Direct3DBackground GetD3DBackground()
        {
            return ms_page.m_d3dBackground;
        }

        /// <summary>
        /// Fills the message overlay and shows it. It always returns 0; the user's answer comes
        /// later through MessageDialogOK.
        /// </summary>
        public static int showMessage(String _pCaption, String _msg, int _id)
        {
            ms_page.MessageTitle.Text = _pCaption;
            ms_page.MessageBody.Text = _msg;
            ms_page.DialogID = _id;

            ms_page.MessageDialog.Visibility = Visibility.Visible;
            return 0;
        }

        /// <summary>
        /// Shows the text-input overlay with the prompt as its title and the initial value already
        /// in the box; InputDialogOK or InputDialogCancel reports the result.
        /// </summary>
        public static void inputDialog(String _pCaption, String _pPrompt, String _pInitialValue, int _id)
        {
            ms_page.InputTitle.Text = _pPrompt;
            ms_page.InputTextBox.Text = _pInitialValue;
            ms_page.DialogID = _id;

            ms_page.InputDialog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Shows the yes/no overlay; QuestionDialogYes and QuestionDialogNo report the answer.
        /// </summary>
        public static void questionDialog(String _pCaption, String _pPrompt, int _id)
        {
            ms_page.QuestionTitle.Text = _pPrompt;
            ms_page.DialogID = _id;

            ms_page.QuestionDialog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Fills the login overlay with the given name and password and shows it for LoginDialogOK
        /// or LoginDialogCancel.
        /// </summary>
        public static void loginDialog(String _pUserName, String _pPassword, int _id)
        {
            ms_page.LoginUserName.Text = _pUserName;
            ms_page.LoginPassowrd.Text = _pPassword;
            ms_page.DialogID = _id;

            ms_page.LoginDialog.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Cancel reports 0 with an empty string, and OK reports 1 with the typed text, so the
        /// engine can tell an empty answer from a cancel.
        /// </summary>
        void InputDialogCancel(Object sender, RoutedEventArgs e)
        {
			m_d3dBackground.SetResult(DialogID, 0,
					String.Empty);
            InputDialog.Visibility = Visibility.Collapsed;
        }

        void InputDialogOK(Object sender, RoutedEventArgs e)
        {
			m_d3dBackground.SetResult(DialogID, 1,
					InputTextBox.Text);
            InputDialog.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Yes sends 1 with "1", and No sends 0 with "0".
        /// </summary>
        void QuestionDialogYes(Object sender, RoutedEventArgs e)
        {
			m_d3dBackground.SetResult(DialogID, 1, "1");
            QuestionDialog.Visibility = Visibility.Collapsed;
    	}

        void QuestionDialogNo(Object sender, RoutedEventArgs e)
        {
			m_d3dBackground.SetResult(DialogID, 0, "0");
            QuestionDialog.Visibility = Visibility.Collapsed;
    	}

        /// <summary>
        /// Sends the name length together with "name#password". The length marks where the name
        /// ends, even if either part contains '#': for "ann" and "x#y" it sends 3 and "ann#x#y".
        /// </summary>
        void LoginDialogOK(Object sender, RoutedEventArgs e)
        {
            m_d3dBackground.SetLoginResult(DialogID, LoginUserName.Text.Length,
					String.Format("{0}#{1}", LoginUserName.Text, LoginPassowrd.Text));
            LoginDialog.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Cancel sends length 0 and an empty string.
        /// </summary>
        void LoginDialogCancel(Object sender, RoutedEventArgs e)
        {
			m_d3dBackground.SetLoginResult(DialogID, 0, String.Empty);
            LoginDialog.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A message box has only one button, so it always reports 1 with "OK".
        /// </summary>
        void MessageDialogOK(Object sender, RoutedEventArgs e)
        {
			m_d3dBackground.SetResult(DialogID, 1, "OK");
            MessageDialog.Visibility = Visibility.Collapsed;
        }

	/// <summary>
	/// Uses a new HttpClient for each request and disposes it when the method finishes, after
	/// SendHttpResult has handed the result to the engine.
	/// </summary>
	public async void httpGet(String _url, int _id)
	{
		using var client = new HttpClient();
		await SendHttpResult(() => client.GetAsync(_url), _id);
	}

	/// <summary>
	/// The post body is encoded as UTF-8 and sent as raw bytes.
	/// </summary>
	public async void httpPost(String _url, String _post, int _id)
	{
		byte[] contentBuffer = Encoding.UTF8.GetBytes(_post);
		using var contentToSend = new ByteArrayContent(contentBuffer);

		using var client = new HttpClient();
		await SendHttpResult(() => client.PostAsync(_url, contentToSend), _id);
	}

	/// <summary>
	/// Runs the request, reads the response body, and passes body, status and id to the engine in a
	/// single call.
	/// </summary>
	private async Task SendHttpResult(Func<Task<HttpResponseMessage>> _request, int _id)
	{
		// A successful response always reports 200, whatever success code the server actually
		// returned; failures report their real status code, and 0 when no answer came at all
		// (timeout, DNS failure, refused connection).
		int status = 200;
		byte[] content;
		try
		{
			// The request delegate runs here, inside the try, so connection failures are caught
			// below and reported as status 0.
			using var response = await _request();

			// For example, a 404 reports 404 along with its body, while a 201 reports 200.
			if (!response.IsSuccessStatusCode)
			{
			    // Handle error
			    status = (int)response.StatusCode;
			}
			// The body is read for failed responses as well, so the engine also receives error
			// pages.
			content = await response.Content.ReadAsByteArrayAsync();
		}
		catch (Exception)
		{
			// Any exception, whether from sending the request or reading the body, ends up as
			// status 0 with an empty body.
			status = 0;
			content = new byte[0];
		}

		// Goes through ms_page rather than this, so the result reaches the background of the page
		// that native code talks to.
		ms_page.m_d3dBackground.SetHttpResult(content, status, _id);
	}

	/// <summary>
	/// Ends the whole application, not just this page.
	/// </summary>
	public static void Quit()
	{
		Application.Current.Exit();
	}

          /// <summary>
          /// Fills every slot, so the null-slot checks in MoveAd, MySetAdVisible and IsAdVisible
          /// only matter if a slot is later cleared.
          /// </summary>
          private void InitAds()
          {
                m_ads = new AdInfo[MAX_ADS];
                for (int i = 0; i < MAX_ADS; ++ i)
                {
                      m_ads[i] = new AdInfo();
                }
          }

         /// <summary>
         /// Width in pixels for an ad type code; a code with no case gives 0, for example type 3
         /// gives 250.
         /// </summary>
         public static int GetRawAdWidth(int _type)
         {
               int rawWidth = 0;

               switch (_type)
               {
               case W8_AD_TYPE_160_CLICK_TO_FULLSCREEN_IMAGE:
               case W8_AD_TYPE_160_CLICK_TO_FULLSCREEN_VIDEO:
               case W8_AD_TYPE_160_IMAGE_AD:
                     rawWidth = 160;
                     break;
               case W8_AD_TYPE_250_IMAGE_PLUS_TEXT_AD:
               case W8_AD_TYPE_250_TEXT_AD:
               case W8_AD_TYPE_250_IMAGE_AD_CLICK_TO_FULLSCREEN:
               case W8_AD_TYPE_250_IMAGE_AD_WITH_HOTSPOTS:
               case W8_AD_TYPE_250_IMAGE_AD_PLUS_TEXT:
                     rawWidth = 250;
                     break;
               case W8_AD_TYPE_292_IMAGE_AD_PLUS_TEXT:
                     rawWidth = 292;
                     break;
               case W8_AD_TYPE_300_CLICK_TO_FULLSCREEN_IMAGE:
               case W8_AD_TYPE_300_CLICK_TO_FULLSCREEN_VIDEO:
               case W8_AD_TYPE_300_IMAGE_PLUS_TEXT_AD:
               case W8_AD_TYPE_300_IMAGE_AD_WITH_HOTSPOTS:
                     rawWidth = 300;
                     break;
               case W8_AD_TYPE_500_IMAGE_PLUS_TEXT_AD:
                     rawWidth = 500;
                     break;
               case W8_AD_TYPE_728_CLICK_TO_FULLSCREEN_IMAGE:
               case W8_AD_TYPE_728_CLICK_TO_FULLSCREEN_VIDEO:
               case W8_AD_TYPE_728_IMAGE_AD:
                     rawWidth = 728;
                     break;
               }
               return rawWidth;
         }

         /// <summary>
         /// Height in pixels for an ad type code; a code with no case gives 0, for example type 3
         /// gives 125, so type 3 is 250×125.
         /// </summary>
         public static int GetRawAdHeight(int _type)
         {
               int rawHeight = 0;

               switch (_type)
               {
               case W8_AD_TYPE_160_CLICK_TO_FULLSCREEN_IMAGE:
               case W8_AD_TYPE_160_CLICK_TO_FULLSCREEN_VIDEO:
               case W8_AD_TYPE_160_IMAGE_AD:
                     rawHeight = 600;
                     break;
               case W8_AD_TYPE_250_IMAGE_PLUS_TEXT_AD:
                     rawHeight = 125;
                     break;
               case W8_AD_TYPE_250_TEXT_AD:
               case W8_AD_TYPE_250_IMAGE_AD_CLICK_TO_FULLSCREEN:
               case W8_AD_TYPE_250_IMAGE_AD_WITH_HOTSPOTS:
               case W8_AD_TYPE_250_IMAGE_AD_PLUS_TEXT:
               case W8_AD_TYPE_300_CLICK_TO_FULLSCREEN_IMAGE:
               case W8_AD_TYPE_300_CLICK_TO_FULLSCREEN_VIDEO:
               case W8_AD_TYPE_300_IMAGE_PLUS_TEXT_AD:
               case W8_AD_TYPE_300_IMAGE_AD_WITH_HOTSPOTS:
                     rawHeight = 250;
                     break;
               case W8_AD_TYPE_292_IMAGE_AD_PLUS_TEXT:
                     rawHeight = 60;
                     break;
               case W8_AD_TYPE_500_IMAGE_PLUS_TEXT_AD:
                     rawHeight = 130;
                     break;
               case W8_AD_TYPE_728_CLICK_TO_FULLSCREEN_IMAGE:
               case W8_AD_TYPE_728_CLICK_TO_FULLSCREEN_VIDEO:
               case W8_AD_TYPE_728_IMAGE_AD:
                     rawHeight = 90;
                     break;
               }
               return rawHeight;
         }

         /// <summary>
         /// Moves the ad first and then shows it, so the ad appears already at its new position.
         /// </summary>
         public static void EnableAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index)
         {
               if (_index < 0 || _index >= MAX_ADS)
               {
                     return;
               }
               MoveAd(_origX, _origY, _x, _y, _rotModifier, _index);
               MySetAdVisible(_index, true);
         }

         /// <summary>
         /// Builds the ad inside a Grid that stays collapsed until EnableAd or MySetAdVisible shows
         /// it. The Grid sits on the swap-chain panel, so the ad draws over the game. Exceptions
         /// are swallowed, and m_Initialised is set only when every step succeeds.
         /// </summary>
         public void CreateAdWork(String _appID, String _adUnitID, int _type, int _index)
         {
               try
               {
                    // The index is not range-checked here; CreateAd checks it before calling.
                    AdInfo ad_info = ms_page.m_ads[_index];

                    ad_info.m_ad_container = new Grid();
                    ad_info.m_ad_container.Visibility = Visibility.Collapsed;
   
                    ad_info.m_ad = new AdControl();
                    AdControl theAd = ad_info.m_ad;
   
                    theAd.ApplicationId = _appID;
                    theAd.AdUnitId = _adUnitID;
                    theAd.Width = GetRawAdWidth(_type);
                    theAd.Height = GetRawAdHeight(_type);
                    // The control is itself visible; whether the ad shows is controlled by the
                    // container Grid.
                    theAd.IsAutoRefreshEnabled = true;
                    theAd.Visibility = Visibility.Visible;

                    ad_info.m_ad_container.Children.Add(theAd);
                    DXSwapChainPanel.Children.Add(ad_info.m_ad_container);

                    ad_info.m_Initialised = true;
               }
               catch (Exception)
               {
               }
         }

         /// <summary>
         /// Only the first creation counts: if the slot already has a control, the call returns
         /// without changing type or position.
         /// </summary>
         public static void CreateAd(String _appID, String _adUnitID, int _type, int _index)
         {
               if (_index < 0 || _index >= MAX_ADS)
               {
                     return;
               }
   
               AdInfo ad_info = ms_page.m_ads[_index];
               if (ad_info.m_ad != null)
               {
                     return;
               }
   
               // The type is stored before the control is built, because later size and move
               // calculations read it from the slot.
               ad_info.m_type = _type;
               ad_info.m_posX = 0;
               ad_info.m_posY = 0;

               ms_page.CreateAdWork(_appID, _adUnitID, _type, _index);
         }

	/// <summary>
	/// Applies the matrix to the AdControl, not to its container, and does nothing while the slot
	/// has no control.
	/// </summary>
	public void MoveAdWork(Windows.UI.Xaml.Media.Matrix _newMat, int _index)
      {
	    try
            {
                AdInfo ad_info = m_ads[_index];

                MatrixTransform transform = new Windows.UI.Xaml.Media.MatrixTransform();
                transform.Matrix = _newMat;

                if (ad_info.m_ad != null)
                {
                    ad_info.m_ad.RenderTransform = transform;
                }
            }
            catch (Exception)
            {
            }
	}

	/// <summary>
	/// Records both the original and the current position, then places the ad with a translation
	/// equal to the position plus half the ad's size.
	/// </summary>
	public static void MoveAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index)
	{
		if (_index < 0 || _index >= MAX_ADS)
		{
			return;
		}
		if (ms_page.m_ads[_index] == null)
		{
			return;
		}
                AdInfo ad_info = ms_page.m_ads[_index];
		ad_info.m_origPosX = _origX;
		ad_info.m_origPosY = _origY;
		ad_info.m_posX = _x;
		ad_info.m_posY = _y;
    
                Windows.UI.Xaml.Media.Matrix newMat = Windows.UI.Xaml.Media.Matrix.Identity;
                // Worked example: type 16 (728×90) placed at (100, 50) gets offsets of 100 + 364 =
                // 464 and 50 + 45 = 95.
                newMat.OffsetX = _x + GetRawAdWidth(ad_info.m_type) * 0.5;
                newMat.OffsetY = _y + GetRawAdHeight(ad_info.m_type) * 0.5;
                ms_page.MoveAdWork(newMat, _index);
        }

	/// <summary>
	/// Switches the container rather than the control, and only once a control exists.
	/// </summary>
	public void SetAdVisibleWork(int _index, bool _isVisible)
      {
            try
            {
                 if (ms_page.m_ads[_index].m_ad != null)
                 {
                     if (_isVisible)
                     {
                          ms_page.m_ads[_index].m_ad_container.Visibility = Visibility.Visible;
                     }
                     else
                     {
                          ms_page.m_ads[_index].m_ad_container.Visibility = Visibility.Collapsed;
                     }
                  }
            }
            catch (Exception)
            {
            }
      }

      /// <summary>
      /// Records the requested visibility before trying to apply it, so IsAdVisible reports the
      /// request even for a slot whose ad was never created.
      /// </summary>
      public static void MySetAdVisible(int _index, bool _isVisible)
      {
            if (_index < 0 || _index >= MAX_ADS)
            {
                  return;
            }
            if (ms_page.m_ads[_index] == null)
            {
                  return;
            }
            ms_page.m_ads[_index].m_isVisible = _isVisible;
            ms_page.SetAdVisibleWork(_index, _isVisible);
      }

      public static bool IsAdVisible(int _index)
      {
            if (_index < 0 || _index >= MAX_ADS)
            {
                  return false;
            }
            if (ms_page.m_ads[_index] == null)
            {
                  return false;
            }
            return ms_page.m_ads[_index].m_isVisible;
      }

      /// <summary>
      /// These two getters return what MoveAd stored as the original position, or 0 for an index
      /// out of range.
      /// </summary>
      public static int GetAdOrigPosX(int _index)
      {
            if (_index < 0 || _index >= MAX_ADS)
            {
                  return 0;
            }
            return ms_page.m_ads[_index].m_origPosX;
      }

      public static int GetAdOrigPosY(int _index)
      {
            if (_index < 0 || _index >= MAX_ADS)
            {
                  return 0;
            }
            return ms_page.m_ads[_index].m_origPosY;
      }

      /// <summary>
      /// Returns the size for the slot's stored type, not the measured size of the control.
      /// </summary>
      public static int GetAdWidth(int _index)
      {
           if (_index < 0 || _index >= MAX_ADS)
           {
                 return 0;
           }
           return GetRawAdWidth(ms_page.m_ads[_index].m_type);
      }

      public static int GetAdHeight(int _index)
      {
           if (_index < 0 || _index >= MAX_ADS)
           {
               return 0;
           }
           return GetRawAdHeight(ms_page.m_ads[_index].m_type);
      }

      /// <summary>
      /// Lets the engine find out how many slot indexes it may use.
      /// </summary>
      public static int GetMaxAds()
      {
            return MAX_ADS;
      }
    }
}
