/*
 * Tests the in-game dialogs of MainPage.xaml, the system message dialog and HTTP requests, each by
 * checking the exact call the app makes back to the engine. Dialogs are answered by clicking their
 * buttons directly. HTTP is answered by a local HttpListener on a free port, and then by nothing
 * once the listener is closed.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace WinMetroRunner.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// Clicks the button with that content inside the named dialog panel of MainPage.xaml.
        /// </summary>
        static void Press(string _panel, string _content)
        {
            // Single fails unless exactly one button in the panel, nested panels included, has
            // that content.
            Button button = Buttons(AppHost.Find<Panel>(_panel)).Single(b => (string)b.Content == _content);
            button.Click(button, new RoutedEventArgs());
        }

        static System.Collections.Generic.IEnumerable<Button> Buttons(Panel _panel)
        {
            // Direct buttons come first, then those of each nested panel, found by recursion to
            // any depth.
            return _panel.Children.OfType<Button>().Concat(_panel.Children.OfType<Panel>().SelectMany(Buttons));
        }

        [Fact]
        public void InGameDialogsShowTheirTextsAndAnswerTheEngine()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;

            cpp.ShowMessage("Title", "Body", 7);
            Assert.Equal("Title", AppHost.Find<TextBlock>("MessageTitle").Text);
            Assert.Equal("Body", AppHost.Find<TextBlock>("MessageBody").Text);
            Assert.Equal(Visibility.Visible, AppHost.Find<UIElement>("MessageDialog").Visibility);
            Press("MessageDialog", "OK");
            Assert.Equal(Visibility.Collapsed, AppHost.Find<UIElement>("MessageDialog").Visibility);

            cpp.InputDialog("Cap", "Your name?", "Ann", 8);
            Assert.Equal("Your name?", AppHost.Find<TextBlock>("InputTitle").Text);
            Assert.Equal("Ann", AppHost.Find<TextBox>("InputTextBox").Text);
            AppHost.Find<TextBox>("InputTextBox").Text = "Bob";
            // The answer is the text box as edited, not the default passed in.
            Press("InputDialog", "OK");
            cpp.InputDialog("Cap", "Again?", "", 8);
            Press("InputDialog", "Cancel");

            cpp.QuestionDialog("Cap", "Sure?", 10);
            Press("QuestionDialog", "Yes");
            cpp.QuestionDialog("Cap", "Sure?", 11);
            Press("QuestionDialog", "No");

            cpp.LoginDialog("ann", "pw", 9);
            // OK sends the user and password joined by '#' with 3 as the second argument; Cancel
            // sends 0 and an empty string.
            Press("LoginDialog", "OK");
            cpp.LoginDialog("ann", "pw", 9);
            Press("LoginDialog", "Cancel");
            Assert.Equal(Visibility.Collapsed, AppHost.Find<UIElement>("LoginDialog").Visibility);

            // The last seven calls must be exactly these, in this order, so each press sends one
            // result and nothing else is recorded between them.
            Assert.Equal(new[]
            {
                "SetResult(7, 1, \"OK\")", "SetResult(8, 1, \"Bob\")", "SetResult(8, 0, \"\")",
                "SetResult(10, 1, \"1\")", "SetResult(11, 0, \"0\")",
                "SetLoginResult(9, 3, \"ann#pw\")", "SetLoginResult(9, 0, \"\")"
            }, engine.Calls[^7..]);
        }

        [Fact]
        public void SystemMessageShowsAMessageDialog()
        {
            var engine = AppHost.Launch();

            engine.Run("MessageDialog Hello");

            Assert.Equal("Hello", MessageDialog.Shown.Last().Content);
        }

        [Fact]
        public void HttpHandsTheEngineTheAnswerAndItsStatus()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;
            // Binding to port 0 lets the system pick a free port; the probe is stopped at once so
            // the HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string url = "http://127.0.0.1:" + port + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Serves exactly three requests: /missing gets 404 and a fixed text, and any other
                // path gets 200 with the method and body echoed back.
                Task.Run(() =>
                {
                    for (int i = 0; i < 3; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        bool found = context.Request.Url.AbsolutePath != "/missing";
                        context.Response.StatusCode = found ? 200 : 404;
                        byte[] answer = Encoding.UTF8.GetBytes(found ? "got " + context.Request.HttpMethod + " " + body : "no such page");
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                });

                cpp.HttpGet(url + "page", 1);
                // A GET has no body, so the echo ends in a space.
                Assert.Equal("SetHttpResult(\"got GET \", 200, 1)", AppHost.WaitForCall(engine, "SetHttpResult"));
                cpp.HttpGet(url + "missing", 2);
                // WaitForCall returns the first match in the call list, so each later wait uses a
                // longer prefix that earlier results do not share.
                Assert.Equal("SetHttpResult(\"no such page\", 404, 2)", AppHost.WaitForCall(engine, "SetHttpResult(\"no"));
                cpp.HttpPost(url + "form", "name=Zoë", 3);
                // The body round-trips as UTF-8, ë included.
                Assert.Equal("SetHttpResult(\"got POST name=Zoë\", 200, 3)", AppHost.WaitForCall(engine, "SetHttpResult(\"got POST"));
            }

            // Nothing listens any more: no answer comes, so status 0 and an empty body.
            cpp.HttpGet(url + "page", 4);
            AppHost.WaitForCall(engine, "SetHttpResult(\"\", 0, 4)");
            cpp.HttpPost(url + "form", "name=Zoë", 5);
            AppHost.WaitForCall(engine, "SetHttpResult(\"\", 0, 5)");
        }
    }
}
