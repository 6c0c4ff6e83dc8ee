// Stand-in for the Windows Runtime's tile and badge notifications and secondary tiles
// (Windows.UI.Notifications, Windows.UI.StartScreen), not available off Windows: a handful of
// tile templates with their text and image slots; the updaters and the Start screen keep what
// they are given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.UI.Notifications
{
    public enum TileTemplateType
    {
        TileSquareBlock,
        TileSquareText02,
        TileSquareText04,
        TileSquareImage,
        TileSquarePeekImageAndText02,
        TileSquarePeekImageAndText04,
        TileWideText03,
        TileWideImageAndText01
    }

    public enum BadgeTemplateType { BadgeGlyph, BadgeNumber }

    public sealed class TileNotification
    {
        public TileNotification(XmlDocument _content)
        {
            Content = _content;
        }

        public XmlDocument Content { get; }
        /// <summary>
        /// The stub never reads ExpirationTime, so an expired notification stays in Notifications;
        /// on Windows an expired notification is taken off the tile.
        /// </summary>
        public DateTimeOffset? ExpirationTime { get; set; }
        public string Tag { get; set; }
    }

    public sealed class BadgeNotification
    {
        public BadgeNotification(XmlDocument _content)
        {
            Content = _content;
        }

        public XmlDocument Content { get; }
    }

    /// <summary>
    /// Shows the latest notification; with the queue on, the latest five, one for each tag.
    /// </summary>
    public sealed class TileUpdater
    {
        private const int QueueLength = 5;
        private readonly List<TileNotification> m_notifications = new List<TileNotification>();

        public bool IsNotificationQueueEnabled { get; private set; }

        /// <summary>
        /// This list exists only in the stub, so code and tests can read back what the tile would
        /// show, newest first; the real TileUpdater gives no way to read the notifications it is
        /// showing.
        /// </summary>
        public IReadOnlyList<TileNotification> Notifications
        {
            get { return m_notifications; }
        }

        public void Update(TileNotification _notification)
        {
            if (!IsNotificationQueueEnabled)
            {
                m_notifications.Clear();
            }
            // Only a notification with a non-empty tag replaces an earlier one. For example, with
            // the queue on, updates tagged "a", "b" and then "a" again leave two entries: the new
            // "a" first, then "b".
            m_notifications.RemoveAll(n => !String.IsNullOrEmpty(n.Tag) && n.Tag == _notification.Tag);
            m_notifications.Insert(0, _notification);
            if (m_notifications.Count > QueueLength)
            {
                m_notifications.RemoveAt(QueueLength);
            }
        }

        public void Clear()
        {
            m_notifications.Clear();
        }

        public void EnableNotificationQueue(bool _enable)
        {
            IsNotificationQueueEnabled = _enable;
        }
    }

    public sealed class BadgeUpdater
    {
        public BadgeNotification Badge { get; private set; }

        public void Update(BadgeNotification _notification)
        {
            Badge = _notification;
        }

        public void Clear()
        {
            Badge = null;
        }
    }

    public static class TileUpdateManager
    {
        private static readonly Dictionary<TileTemplateType, int[]> ms_slots = new Dictionary<TileTemplateType, int[]>
        {
            // images, texts
            { TileTemplateType.TileSquareBlock, new[] { 0, 2 } },
            { TileTemplateType.TileSquareText02, new[] { 0, 2 } },
            { TileTemplateType.TileSquareText04, new[] { 0, 1 } },
            { TileTemplateType.TileSquareImage, new[] { 1, 0 } },
            { TileTemplateType.TileSquarePeekImageAndText02, new[] { 1, 2 } },
            { TileTemplateType.TileSquarePeekImageAndText04, new[] { 1, 1 } },
            { TileTemplateType.TileWideText03, new[] { 0, 1 } },
            { TileTemplateType.TileWideImageAndText01, new[] { 1, 1 } },
        };
        private static readonly TileUpdater ms_application = new TileUpdater();
        private static readonly Dictionary<string, TileUpdater> ms_secondary = new Dictionary<string, TileUpdater>();

        public static XmlDocument GetTemplateContent(TileTemplateType _type)
        {
            StringBuilder binding = new StringBuilder();
            int[] slots = ms_slots[_type];
            for (int i = 1; i <= slots[0]; i++)
            {
                binding.AppendFormat("<image id=\"{0}\" src=\"\"/>", i);
            }
            for (int i = 1; i <= slots[1]; i++)
            {
                binding.AppendFormat("<text id=\"{0}\"></text>", i);
            }
            XmlDocument document = new XmlDocument();
            document.LoadXml(String.Format("<tile><visual><binding template=\"{0}\">{1}</binding></visual></tile>", _type, binding));
            return document;
        }

        public static TileUpdater CreateTileUpdaterForApplication()
        {
            return ms_application;
        }

        public static TileUpdater CreateTileUpdaterForSecondaryTile(string _tileId)
        {
            // As on Windows, a secondary tile that is not pinned cannot be updated.
            if (!Windows.UI.StartScreen.SecondaryTile.Exists(_tileId))
            {
                throw new Exception("Element not found.");
            }
            return Updater(ms_secondary, _tileId);
        }

        internal static T Updater<T>(Dictionary<string, T> _updaters, string _tileId) where T : new()
        {
            T updater;
            if (!_updaters.TryGetValue(_tileId, out updater))
            {
                updater = new T();
                _updaters.Add(_tileId, updater);
            }
            return updater;
        }
    }

    public static class BadgeUpdateManager
    {
        private static readonly BadgeUpdater ms_application = new BadgeUpdater();
        private static readonly Dictionary<string, BadgeUpdater> ms_secondary = new Dictionary<string, BadgeUpdater>();

        public static XmlDocument GetTemplateContent(BadgeTemplateType _type)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml("<badge value=\"\"/>");
            return document;
        }

        public static BadgeUpdater CreateBadgeUpdaterForApplication()
        {
            return ms_application;
        }

        public static BadgeUpdater CreateBadgeUpdaterForSecondaryTile(string _tileId)
        {
            return TileUpdateManager.Updater(ms_secondary, _tileId);
        }
    }
}

namespace Windows.UI.StartScreen
{
    [Flags]
    public enum TileOptions { None = 0, ShowNameOnLogo = 1, ShowNameOnWideLogo = 2, CopyOnDeployment = 4 }

    public enum ForegroundText { Dark, Light }

    /// <summary>
    /// Pinning and unpinning take effect at once (the user's confirmation is not modelled); the
    /// pinned tiles are kept for the app.
    /// </summary>
    public sealed class SecondaryTile
    {
        /// <summary>
        /// Pinned tiles are kept only in this in-memory map, so they are lost when the process
        /// exits; on Windows a pinned secondary tile stays pinned across launches until it is
        /// unpinned.
        /// </summary>
        private static readonly Dictionary<string, SecondaryTile> ms_pinned = new Dictionary<string, SecondaryTile>();

        public SecondaryTile(string _tileId)
        {
            TileId = _tileId;
        }

        public SecondaryTile(string _tileId, string _shortName, string _displayName, string _arguments, TileOptions _tileOptions, Uri _logoReference, Uri _wideLogoReference)
        {
            TileId = _tileId;
            ShortName = _shortName;
            DisplayName = _displayName;
            Arguments = _arguments;
            TileOptions = _tileOptions;
            Logo = _logoReference;
            WideLogo = _wideLogoReference;
        }

        public string TileId { get; }
        public string ShortName { get; set; }
        public string DisplayName { get; set; }
        public string Arguments { get; set; }
        public TileOptions TileOptions { get; set; }
        public Uri Logo { get; set; }
        public Uri WideLogo { get; set; }
        public ForegroundText ForegroundText { get; set; }

        public static bool Exists(string _tileId)
        {
            return ms_pinned.ContainsKey(_tileId);
        }

        public static IAsyncOperation<IReadOnlyList<SecondaryTile>> FindAllAsync()
        {
            IReadOnlyList<SecondaryTile> tiles = ms_pinned.Values.ToList();
            return AsyncInfo.Run(token => Task.FromResult(tiles));
        }

        public IAsyncOperation<bool> RequestCreateAsync()
        {
            bool created = !ms_pinned.ContainsKey(TileId);
            ms_pinned[TileId] = this;
            return AsyncInfo.Run(token => Task.FromResult(created));
        }

        public IAsyncOperation<bool> RequestDeleteAsync()
        {
            bool deleted = ms_pinned.Remove(TileId);
            return AsyncInfo.Run(token => Task.FromResult(deleted));
        }
    }
}
