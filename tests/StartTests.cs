/*
 * Drives the app through its host to check start-up, window life-cycle handling and the scripted
 * command loop. The first two tests launch in-process with AppHost.Launch and read the returned
 * engine's Calls log, where each engine call is recorded as a formatted string. The third test
 * starts the built program as a separate dotnet process and talks to it over standard input and
 * output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Windows.ApplicationModel;
using Windows.Graphics.Display;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Xunit;

namespace WinMetroRunner.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsMainPageAndInitialisesTheEngine()
        {
            // The expected SetLaunchParams entry shows the launch string split on '&' into two
            // separate parameters.
            var engine = AppHost.Launch("a=1&b=2");

            Assert.IsType<MainPage>(Window.Current.Content);
            // During launch the engine must receive the core window, the swap-chain panel named
            // DXSwapChainPanel and a DPI of 96.
            Assert.Contains("Initialize(CoreWindow, SwapChainBackgroundPanel#DXSwapChainPanel, 96)", engine.Calls);
            Assert.Contains("SetLaunchParams([\"a=1\", \"b=2\"])", engine.Calls);
        }

        [Fact]
        public void WindowLifePausesResizesAndRotatesTheEngine()
        {
            var engine = AppHost.Launch();
            CoreWindow core = Window.Current.CoreWindow;

            // Deactivation pauses the engine, code activation resumes it and hiding the window
            // pauses it again; the later resize is expected to resume it after the size update.
            core.Activated(core, new WindowActivatedEventArgs(CoreWindowActivationState.Deactivated));
            core.Activated(core, new WindowActivatedEventArgs(CoreWindowActivationState.CodeActivated));
            core.VisibilityChanged(core, new VisibilityChangedEventArgs(false));
            Window.Current.Resize(1024, 600);
            // The new DPI is only read when the changed event fires, so the value is set before
            // the event is raised.
            DisplayProperties.LogicalDpi = 120;
            DisplayProperties.LogicalDpiChanged(null);
            // Each orientation change should log a window-size update followed by SetOrientation
            // with the engine's value for that orientation.
            DisplayProperties.CurrentOrientation = DisplayOrientations.LandscapeFlipped;
            DisplayProperties.OrientationChanged(null);
            DisplayProperties.CurrentOrientation = DisplayOrientations.Portrait;
            DisplayProperties.OrientationChanged(null);
            var suspending = new SuspendingEventArgs();
            Application.Current.Suspending(Application.Current, suspending);

            // The range operator keeps only the last eleven calls, so calls made during launch are
            // left out of the comparison.
            Assert.Equal(new[]
            {
                "SetAppPaused(true)", "SetAppPaused(false)", "SetAppPaused(true)",
                "UpdateForWindowSizeChange()", "ResizeEvent(1024, 600)", "SetAppPaused(false)",
                "SetDpi(120)",
                "UpdateForWindowSizeChange()", "SetOrientation(1)",
                "UpdateForWindowSizeChange()", "SetOrientation(4)"
            }, engine.Calls[^11..]);
            // The suspending handler is expected to complete the deferral taken from the event
            // args.
            Assert.True(suspending.SuspendingOperation.Deferral.IsCompleted);
        }

        [Fact]
        public void ScriptRunsInFramesAndQuitEndsTheProgram()
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            // The built program is run from the test output folder with one launch parameter.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WinMetroRunner.dll"));
            start.ArgumentList.Add("x=5");

            using (Process program = Process.Start(start))
            {
                // An unknown call must be reported as an error without ending the loop, because
                // the GetMaxAds line after it still gets an answer.
                program.StandardInput.WriteLine("NoSuchCall 1");
                program.StandardInput.WriteLine("GetMaxAds");
                program.StandardInput.WriteLine("Quit");
                // ReadToEnd returns only when the program closes its output, so Quit has to end
                // the process; the 30-second wait stops the test from hanging.
                string output = program.StandardOutput.ReadToEnd();

                Assert.True(program.WaitForExit(30000));
                Assert.Equal(0, program.ExitCode);
                Assert.Contains("SetLaunchParams([\"x=5\"])", output);
                Assert.Contains("error: unknown call NoSuchCall", output);
                Assert.Contains("GetMaxAds -> 5", output);
            }
        }
    }
}
