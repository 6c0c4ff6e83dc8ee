/*
 * Drives the bottom app bar through the engine interface. Enabling toggles its visibility, each
 * added element gets a positive key, the section picks LeftPanel or RightPanel, the icon picks a
 * style from the first merged resource dictionary, and a click calls the engine back with the last
 * argument given when the element was added.
 */
using System.Linq;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Automation;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace WinMetroRunner.Tests
{
    public class AppBarTests
    {
        [Fact]
        public void AppBarButtonIsAddedClickedAndRemoved()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;
            cpp.AppBarEnable(false);
            Assert.Equal(Visibility.Collapsed, AppHost.Page.BottomAppBar.Visibility);
            cpp.AppBarEnable(true);
            Assert.Equal(Visibility.Visible, AppHost.Page.BottomAppBar.Visibility);

            int key = cpp.AppBarAddElement("button", "play", "Play", "global", "Start the game", 7);

            Assert.True(key > 0);
            Button button = AppHost.Find<StackPanel>("RightPanel").Children.OfType<Button>().Single();
            // Same alone would pass if both were null, hence the NotNull check after it.
            Assert.Same(Application.Current.Resources.MergedDictionaries[0]["PlayAppBarButtonStyle"], button.Style);
            Assert.NotNull(button.Style);
            Assert.Equal("Play", AutomationProperties.GetName(button));
            Assert.Equal("Start the game", ((ToolTip)ToolTipService.GetToolTip(button)).Content);
            button.Click(button, new RoutedEventArgs());
            Assert.Equal("GMLCallback(7, 0, \"\")", engine.Calls.Last());

            // A key that was never handed out removes nothing.
            cpp.AppBarRemoveElement(key + 1);
            Assert.Single(AppHost.Find<StackPanel>("RightPanel").Children);
            cpp.AppBarRemoveElement(key);
            Assert.Empty(AppHost.Find<StackPanel>("RightPanel").Children);
        }

        [Fact]
        public void SectionsAndStylesDecideWhereAndHowElementsGo()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;

            int separator = cpp.AppBarAddElement("separator", "", "", "selection", "", 0);
            int unstyled = cpp.AppBarAddElement("button", "nosuchicon", "X", "selection", "", 1);

            // An unknown section returns -2 and adds nothing to either panel.
            Assert.Equal(-2, cpp.AppBarAddElement("button", "play", "Play", "middle", "", 2));
            Assert.True(separator > 0 && unstyled > 0 && separator != unstyled);
            var left = AppHost.Find<StackPanel>("LeftPanel").Children;
            Assert.Equal("|", ((TextBlock)left[0]).Text);
            // An icon with no matching style leaves the button unstyled; the separator is a
            // TextBlock showing a bar.
            Assert.Null(((Button)left[1]).Style);
            Assert.Empty(AppHost.Find<StackPanel>("RightPanel").Children);
        }
    }
}
