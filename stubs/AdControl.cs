// Stand-in for the Microsoft Advertising SDK's ad control, which needs Windows and an ad server:
// a plain element that keeps its ids and refresh setting and shows no ads.
using Windows.UI.Xaml;

namespace Microsoft.Advertising.WinRT.UI
{
    public sealed class AdControl : FrameworkElement
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public bool IsAutoRefreshEnabled { get; set; }
    }
}
