// Stand-in for the game engine (the native WinMetroRunnerAppComponent), which cannot run here.
// Every call it receives, but the per-frame Draw, is written as one line to standard output and
// kept for the tests. The game is a script: lines read from standard input, each `Name arg ...`
// calling that ICPPInterface method of the app; Draw runs the lines that have arrived.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using Windows.Storage;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace WinMetroRunnerAppComponent
{
    /// <summary>
    /// What the engine calls in the app.
    /// </summary>
    public interface ICPPInterface
    {
        int CreateThread(int _pFunc, int _pPayload);
        int Quit();
        int GetDeviceType();
        bool IsInEmulator();
        bool IsBackgroundMusicPlaying();
        void UpdateXnaFrameworkDispatcher();
        double GetOSVersion();
        void ThreadSleep(int _time);
        void SetPowersaveEnable(bool _enable);
        string GetLanguage();
        float GetDPI();
        void InitialiseDebugOutputConnection(string _IPaddress, int _port);
        void CloseDebugOutputConnection();
        void OutputDebug(string _msg);
        string StripAssetsPath(string _filePath, string _assetsPath);
        bool IsTouchscreenAvailable();
        double GetAccelX();
        double GetAccelY();
        double GetAccelZ();
        void CreateAd(string _appID, string _adUnitID, int _type, int _index);
        void EnableAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index);
        void MoveAd(int _origX, int _origY, int _x, int _y, int _rotModifier, int _index);
        void SetAdVisible(int _index, bool _isVisible);
        bool IsAdVisible(int _index);
        int GetAdOrigPosX(int _index);
        int GetAdOrigPosY(int _index);
        int GetAdWidth(int _index);
        int GetAdHeight(int _index);
        int GetMaxAds();
        void Flurry_StartSession(string _apiKey);
        void Flurry_LogEvent(string _eventId);
        void Flurry_LogEventEx(string _eventId, bool _timed=false, int _numParams=0, string[] paramStrings=null);
        void GA_StartSession(string _propertyID);
        void GA_LogEvent(string _actionID, string _label, int _value);
        void MarkedUp_StartSession(string _APIKey);
        void MarkedUp_LogEvent(string _eventID);
        void MarkedUp_LogEventEx(string _eventId, bool _timed = false, int _numParams = 0, string[] paramStrings = null);
        void AppBarEnable(bool _flag);
        int AppBarAddElement(string _type, string _icon, string _label, string _section, string _toolTip, int _callbackScript);
        void AppBarRemoveElement(int _key);
        void MessageDialog(string _message);
        void ShowMessage(string _caption, string _string, int _id);
        void InputDialog(string _pCaption, string _pPrompt, string _pInitialValue, int _id);
        void LoginDialog(string _pUsername, string _pPassword, int _id);
        void QuestionDialog(string _pCaption, string _pPrompt, int _id);
        void IAPActivate(bool _sandbox);
        void IAPAddProduct(string _productsJSON);
        void IAPProductListComplete();
        int IAPProductCount();
        string IAPStoreStatus();
        void IAPAcquire(int _listIndex);
        void IAPConsume(int _listIndex);
        bool IAPProductPurchased(int _listIndex);
        bool IAPProductDownloaded(int _listIndex);
        string IAPProductID(int _listIndex);
        string IAPProductStatus(int _listIndex);
        string IAPProductDetails(int _listIndex);
        string IAPProductFiles(int _listIndex);
        bool IAPCheckTrialLicense();
        void IAPSetSandboxLicense(string _licenseString);
        int TileNotification(string _type, string _jsonData, string _tag, long _expiryTime);
        void TileClear();
        void BadgeNotification(string _glyph, string _secondaryTileId);
        void BadgeNotification(int _num, string _secondaryTileId);
        void BadgeClear();
        void NotificationQueueEnable(bool _enable);
        int TileNotificationBegin(string _template);
        int TileNotificationSecondaryBegin(string _template, string _tileId);
        int TileNotificationExpiry(long time_t);
        int TileNotificationTag(string _tag);
        int TileNotificationTextAdd(string _text);
        int TileNotificationImageAdd(string _imageSrc);
        int TileNotificationEnd();
        void SearchEnable(int _callbackScript);
        void SearchAddSuggestion(string _suggestion);
        void SearchDisable();
        void SecondaryTilePin(string id, string shortName, string displayName, string cmdLineArgs, string[] optionStrings, string imgUrl, string wideImgUrl, string textCol);
        void SecondaryTileDelete(string id);
        void SettingsAddEntry(string _entryName, int _callbackScript);
        void SettingsAddURLEntry(string _entryName, string _url);
        void SettingsAddHTMLEntry(string _id, string _entryName, string _htmlPath);
        void SettingsRemoveEntry(string _entryName);
        void ShareText(string _text, string _title, string _description, bool _immediate);
        void ShareFile(string _filename, string _title, string _description, bool _immediate);
        void ShareURL(string _url, string _title, string _description, bool _immediate);
        void ShareImage(string _filename, string _title, string _description, bool _immediate);
        bool IsNetworkAvailable();
        bool OpenURL(string _url);
        void HttpGet(string _url, int _id);
        void HttpPost(string _url, string _post, int _id);
    }

    /// <summary>
    /// What the app calls in the engine.
    /// </summary>
    public interface ICSInterface
    {
        void SetCPPInterface(ICPPInterface _interface);
        void Initialize(CoreWindow _window, SwapChainBackgroundPanel _panel, float _dpi);
        void SetLaunchParams(string[] _params);
        void SetAppPaused(bool _paused);
        void Draw();
        void UpdateForWindowSizeChange();
        void SetDpi(float _dpi);
        void ResizeEvent(int _width, int _height);
        void SetOrientation(int _orientation);
        void SetResult(int _id, int _result, string _text);
        void SetLoginResult(int _id, int _nameLength, string _text);
        void SetHttpResult(byte[] _body, int _status, int _id);
        void GMLCallback(int _script, int _type, string _text);
        void IAPEvent(int _index);
        string ExpandCompressedFile(string _archivePath, string _destination);
    }

    public sealed class Direct3DBackground : ICSInterface
    {
        private readonly List<string> m_calls = new List<string>();
        private readonly ConcurrentQueue<string> m_script = new ConcurrentQueue<string>();
        private Thread m_scriptReader;

        public ICPPInterface Interface { get; private set; }

        /// <summary>
        /// The calls received so far, one line each, in order.
        /// </summary>
        public string[] Calls
        {
            get
            {
                lock (m_calls)
                {
                    return m_calls.ToArray();
                }
            }
        }

        public void SetCPPInterface(ICPPInterface _interface)
        {
            Interface = _interface;
            Log("SetCPPInterface", _interface.GetType().Name);
        }

        public void Initialize(CoreWindow _window, SwapChainBackgroundPanel _panel, float _dpi)
        {
            // Only logged: nothing is ever drawn into the panel here, whereas the engine renders
            // its frames there.
            Log("Initialize", _window, _panel, _dpi);
        }

        public void SetLaunchParams(string[] _params)
        {
            Log("SetLaunchParams", (object)_params);
        }

        public void SetAppPaused(bool _paused)
        {
            Log("SetAppPaused", _paused);
        }

        /// <summary>
        /// One frame: the script lines that have arrived on standard input are run.
        /// </summary>
        public void Draw()
        {
            if (m_scriptReader == null)
            {
                m_scriptReader = new Thread(ReadScript) { IsBackground = true };
                m_scriptReader.Start();
            }
            string line;
            while (m_script.TryDequeue(out line))
            {
                Console.WriteLine(Run(line));
            }
        }

        public void UpdateForWindowSizeChange()
        {
            Log("UpdateForWindowSizeChange");
        }

        public void SetDpi(float _dpi)
        {
            Log("SetDpi", _dpi);
        }

        public void ResizeEvent(int _width, int _height)
        {
            Log("ResizeEvent", _width, _height);
        }

        public void SetOrientation(int _orientation)
        {
            Log("SetOrientation", _orientation);
        }

        public void SetResult(int _id, int _result, string _text)
        {
            Log("SetResult", _id, _result, _text);
        }

        public void SetLoginResult(int _id, int _nameLength, string _text)
        {
            Log("SetLoginResult", _id, _nameLength, _text);
        }

        public void SetHttpResult(byte[] _body, int _status, int _id)
        {
            Log("SetHttpResult", _body, _status, _id);
        }

        public void GMLCallback(int _script, int _type, string _text)
        {
            Log("GMLCallback", _script, _type, _text);
        }

        public void IAPEvent(int _index)
        {
            Log("IAPEvent", _index);
        }

        /// <summary>
        /// Unpacks the archive into the destination folder, relative to the local folder, and
        /// lists the unpacked files as {"files":[...]} relative to the local folder.
        /// </summary>
        public string ExpandCompressedFile(string _archivePath, string _destination)
        {
            Log("ExpandCompressedFile", _archivePath, _destination);
            string folder = Path.Combine(ApplicationData.Current.LocalFolder.Path, _destination);
            List<string> files = new List<string>();
            using (ZipArchive archive = ZipFile.OpenRead(_archivePath))
            {
                archive.ExtractToDirectory(folder, true);
                foreach (ZipArchiveEntry entry in archive.Entries.Where(e => e.Name.Length > 0))
                {
                    files.Add(_destination.TrimEnd('/') + "/" + entry.FullName);
                }
            }
            return JsonSerializer.Serialize(new Dictionary<string, List<string>> { { "files", files } });
        }

        /// <summary>
        /// Runs one script line, `Name arg ...`: double quotes group words (\" inside them is a
        /// quote), a string[] argument is comma-separated. Answers what the line printed: the
        /// return value, or the error.
        /// </summary>
        public string Run(string _line)
        {
            List<string> words = Split(_line);
            if (words.Count == 0)
            {
                return String.Empty;
            }
            string name = words[0];
            string[] args = words.Skip(1).ToArray();
            MethodInfo[] candidates = typeof(ICPPInterface).GetMethods()
                .Where(m => m.Name == name)
                .OrderBy(m => m.GetParameters().Count(p => p.ParameterType == typeof(string)))
                .ToArray();
            if (candidates.Length == 0)
            {
                return "error: unknown call " + name;
            }
            foreach (MethodInfo method in candidates)
            {
                object[] values;
                if (!TryConvert(method.GetParameters(), args, out values))
                {
                    continue;
                }
                try
                {
                    object result = method.Invoke(Interface, values);
                    return method.ReturnType == typeof(void) ? name : name + " -> " + Format(result);
                }
                catch (TargetInvocationException e)
                {
                    return "error: " + name + " failed: " + e.InnerException.GetType().Name + ": " + e.InnerException.Message;
                }
            }
            return "error: " + name + " does not take the arguments " + String.Join(" ", args);
        }

        private void ReadScript()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                m_script.Enqueue(line);
            }
        }

        private static List<string> Split(string _line)
        {
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            for (int i = 0; i < _line.Length; i++)
            {
                char c = _line[i];
                if (quoted && c == '\\' && i + 1 < _line.Length && _line[i + 1] == '"')
                {
                    word.Append('"');
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    word = word ?? new StringBuilder();
                }
                else if (Char.IsWhiteSpace(c) && !quoted)
                {
                    if (word != null)
                    {
                        words.Add(word.ToString());
                        word = null;
                    }
                }
                else
                {
                    (word = word ?? new StringBuilder()).Append(c);
                }
            }
            if (word != null)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        private static bool TryConvert(ParameterInfo[] _parameters, string[] _args, out object[] _values)
        {
            _values = new object[_parameters.Length];
            if (_args.Length > _parameters.Length || _parameters.Skip(_args.Length).Any(p => !p.HasDefaultValue))
            {
                return false;
            }
            for (int i = 0; i < _parameters.Length; i++)
            {
                if (i >= _args.Length)
                {
                    _values[i] = _parameters[i].DefaultValue;
                    continue;
                }
                Type type = _parameters[i].ParameterType;
                string arg = _args[i];
                if (type == typeof(string))
                {
                    _values[i] = arg;
                }
                else if (type == typeof(string[]))
                {
                    _values[i] = arg.Length == 0 ? new string[0] : arg.Split(',');
                }
                else if (type == typeof(bool))
                {
                    if (arg != "0" && arg != "1" && arg != "true" && arg != "false")
                    {
                        return false;
                    }
                    _values[i] = arg == "1" || arg == "true";
                }
                else
                {
                    try
                    {
                        _values[i] = Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                    catch (OverflowException)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void Log(string _name, params object[] _args)
        {
            string line = _name + "(" + String.Join(", ", _args.Select(Format)) + ")";
            lock (m_calls)
            {
                m_calls.Add(line);
            }
            Console.WriteLine(line);
        }

        private static string Format(object _value)
        {
            if (_value == null)
            {
                return "null";
            }
            if (_value is string)
            {
                return "\"" + _value + "\"";
            }
            if (_value is byte[])
            {
                return Format(Encoding.UTF8.GetString((byte[])_value));
            }
            if (_value is string[])
            {
                return "[" + String.Join(", ", ((string[])_value).Select(Format)) + "]";
            }
            if (_value is bool)
            {
                return (bool)_value ? "true" : "false";
            }
            FrameworkElement element = _value as FrameworkElement;
            if (element != null)
            {
                return element.GetType().Name + "#" + element.Name;
            }
            return _value is IConvertible ? Convert.ToString(_value, CultureInfo.InvariantCulture) : _value.GetType().Name;
        }
    }

    public sealed class AudioInterface
    {
        /// <summary>
        /// The engine's audio loop; no sound device here, so it reports and returns.
        /// </summary>
        public void ThreadFunction()
        {
            Console.WriteLine("AudioInterface.ThreadFunction()");
        }
    }
}
