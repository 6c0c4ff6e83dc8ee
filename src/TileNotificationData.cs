/*
 * Holds the data for one tile notification. Only the text and image arrays are data members, so
 * serialization fills just those two. The constructor's defaults stand for the rest: no XML, a
 * maximum expiry time, zero counts and empty strings.
 */
using System;
using Windows.Data.Xml.Dom;
using System.Runtime.Serialization;

namespace WinMetroRunner
{
    [DataContract]
    class TileNotificationData
    {
        public TileNotificationData()
        {
            tileXml = null;
            expiryTime = DateTime.MaxValue;
            imageCount = 0;
            textCount = 0;
            tag = String.Empty;
            secondaryTileId = String.Empty;
        }
        public XmlDocument tileXml { get; set; }
        public DateTime expiryTime { get; set; }
        public int imageCount { get; set; }
        public int textCount { get; set; }
        public string tag { get; set; }
        public string secondaryTileId { get; set; }
        [DataMember]
        public string[] text { get; set; }
        [DataMember]
        public string[] image { get; set; }
    }
}
