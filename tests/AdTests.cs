/*
 * Checks the ad slots that the engine interface drives. Each created AdControl sits in a Grid
 * under the DXSwapChainPanel, and the tests read that Grid's visibility, the ad's render transform
 * and the interface's getters to follow creation, placement, moving, hiding and the refusal of bad
 * slots.
 */
using System.Linq;
using Microsoft.Advertising.WinRT.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Xunit;

namespace WinMetroRunner.Tests
{
    public class AdTests
    {
        /// <summary>
        /// Single throws unless exactly one Grid holds this ad.
        /// </summary>
        static Grid Container(AdControl _ad)
        {
            return AppHost.Find<Panel>("DXSwapChainPanel").Children.OfType<Grid>().Single(g => g.Children.Contains(_ad));
        }

        static AdControl[] Ads()
        {
            return AppHost.Find<Panel>("DXSwapChainPanel").Children.OfType<Grid>().SelectMany(g => g.Children.OfType<AdControl>()).ToArray();
        }

        [Fact]
        public void AdIsCreatedPlacedShownAndHidden()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;

            cpp.CreateAd("app", "unit", 16, 0);
            AdControl ad = Ads().Single();
            Assert.Equal(("app", "unit", 728.0, 90.0, true), (ad.ApplicationId, ad.AdUnitId, ad.Width, ad.Height, ad.IsAutoRefreshEnabled));
            Assert.Equal(Visibility.Collapsed, Container(ad).Visibility);

            // A new ad starts collapsed; enabling it shows it and keeps the first two arguments as
            // the original position read back below.
            cpp.EnableAd(10, 12, 100, 20, 0, 0);
            Matrix placed = ((MatrixTransform)ad.RenderTransform).Matrix;
            Assert.Equal((464.0, 65.0), (placed.OffsetX, placed.OffsetY));
            Assert.Equal(Visibility.Visible, Container(ad).Visibility);
            Assert.True(cpp.IsAdVisible(0));
            Assert.Equal(new[] { 10, 12, 728, 90 }, new[] { cpp.GetAdOrigPosX(0), cpp.GetAdOrigPosY(0), cpp.GetAdWidth(0), cpp.GetAdHeight(0) });

            // Only the third and fourth arguments change, from 100 and 20 to 0, and the offset
            // falls by just those amounts: 464 to 364 and 65 to 45.
            cpp.MoveAd(10, 12, 0, 0, 0, 0);
            Matrix moved = ((MatrixTransform)ad.RenderTransform).Matrix;
            Assert.Equal((364.0, 45.0), (moved.OffsetX, moved.OffsetY));

            cpp.SetAdVisible(0, false);
            Assert.Equal(Visibility.Collapsed, Container(ad).Visibility);
            Assert.False(cpp.IsAdVisible(0));
        }

        [Fact]
        public void AdSlotsKeepTheirFirstAdAndRefuseBadIndices()
        {
            var engine = AppHost.Launch();
            var cpp = (CPPInterface)engine.Interface;

            cpp.CreateAd("first", "unit", 16, 0);
            cpp.CreateAd("second", "unit", 2, 0);
            // Slot 0 is taken, so second is ignored; -1 and 5 fall outside the five slots
            // GetMaxAds reports, so neither creates an ad.
            cpp.CreateAd("bad", "unit", 16, -1);
            cpp.CreateAd("bad", "unit", 16, 5);
            cpp.CreateAd("odd", "unit", 99, 1);

            Assert.Equal(new[] { "first", "odd" }, Ads().Select(a => a.ApplicationId));
            // Type 99 still creates an ad in slot 1, but with a size of zero.
            Assert.Equal((0, 0), (cpp.GetAdWidth(1), cpp.GetAdHeight(1)));
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { cpp.GetAdOrigPosX(5), cpp.GetAdOrigPosY(-1), cpp.GetAdWidth(5), cpp.GetAdHeight(-1) });
            Assert.False(cpp.IsAdVisible(5));
            Assert.Equal(5, cpp.GetMaxAds());
        }
    }
}
