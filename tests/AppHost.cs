using System;
using System.Linq;
using System.Threading;
using Windows.UI.Xaml;
using WinMetroRunnerAppComponent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinMetroRunner.Tests
{
    /// <summary>
    /// Launches the real App as Program.Main does, without the frame loop.
    /// </summary>
    static class AppHost
    {
        public static Direct3DBackground Launch(string _arguments = "")
        {
            Application.Launch((p) => new App(), _arguments);
            return MainPage.GetD3DBackground();
        }

        public static MainPage Page
        {
            get { return (MainPage)Window.Current.Content; }
        }

        public static T Find<T>(string _name)
        {
            return (T)Page.FindName(_name);
        }

        /// <summary>
        /// Waits for the engine to have received a call that starts with the given text.
        /// </summary>
        public static string WaitForCall(Direct3DBackground _engine, string _prefix, int _timeoutMs = 10000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(_timeoutMs);
            while (DateTime.UtcNow < end)
            {
                string call = _engine.Calls.FirstOrDefault(c => c.StartsWith(_prefix));
                if (call != null)
                {
                    return call;
                }
                Thread.Sleep(20);
            }
            throw new TimeoutException("The engine got no " + _prefix + " call; it got: " + String.Join(" | ", _engine.Calls));
        }
    }
}
