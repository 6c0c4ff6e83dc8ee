/*
 * Holds one ad's state as public fields (its containing grid, the ad control, original and current
 * positions, a type code, and visibility and setup flags) with no behavior of its own.
 */
using Windows.UI.ApplicationSettings;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Core;
using Microsoft.Advertising.WinRT.UI;
using Windows.UI.Popups;
using Windows.Networking.Connectivity;

namespace WinMetroRunner
{
    public class AdInfo
    {
        public Grid m_ad_container;
	    public AdControl m_ad;
	    public int m_origPosX;
        public int m_origPosY;
	    public int m_posX; 
	    public int m_posY; 
	    public int m_type;
	    public bool m_isVisible; 
	    public bool m_Initialised;

        public AdInfo() { }
    };

}
