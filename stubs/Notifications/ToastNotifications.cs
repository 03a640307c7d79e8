// Stand-in for the Windows toast API (Windows.Data.Xml.Dom, Windows.UI.Notifications and the desktop
// compat helper); Windows' notification centre is a host, so toasts are recorded and logged.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using NLog;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;

namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// Records toasts instead of showing them. Each notifier's Show adds to one process-wide
    /// history and logs the toast's XML. Remove and RemoveGroup take toasts out by tag and group,
    /// and use the app id only in the log.
    /// </summary>
    public class XmlDocument
    {
        private XDocument _document;

        public void LoadXml(string i_Xml) => _document = XDocument.Parse(i_Xml);

        public string GetXml() => _document.ToString(SaveOptions.DisableFormatting);
    }
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public ToastNotification(XmlDocument i_Content) => Content = i_Content;

        public XmlDocument Content { get; }

        public string Tag { get; set; }

        public string Group { get; set; }
    }

    public class ToastNotifier
    {
        public void Show(ToastNotification i_Toast) => ToastNotificationManager.History.Add(i_Toast);
    }

    /// <summary>
    /// The toasts shown and not yet removed.
    /// </summary>
    public class ToastNotificationHistory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly List<ToastNotification> _toasts = new List<ToastNotification>();

        internal void Add(ToastNotification i_Toast)
        {
            lock (_toasts)
                _toasts.Add(i_Toast);
            Logger.Info($"Toast shown (tag {i_Toast.Tag}, group {i_Toast.Group}): {i_Toast.Content.GetXml()}");
        }

        /// <summary>
        /// Removes the toast with that tag and group; throws when there is none.
        /// </summary>
        public void Remove(string i_Tag, string i_Group, string i_AppId)
        {
            lock (_toasts)
            {
                if (_toasts.RemoveAll(i_Toast => i_Toast.Tag == i_Tag && i_Toast.Group == i_Group) == 0)
                    throw new ArgumentException($"No toast with tag {i_Tag} in group {i_Group}");
            }
            Logger.Info($"Toast removed (tag {i_Tag}, group {i_Group}, app {i_AppId})");
        }

        public void RemoveGroup(string i_Group, string i_AppId)
        {
            int count;
            lock (_toasts)
                count = _toasts.RemoveAll(i_Toast => i_Toast.Group == i_Group);
            Logger.Info($"{count} toasts removed (group {i_Group}, app {i_AppId})");
        }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotificationHistory History { get; } = new ToastNotificationHistory();
    }
}

namespace DesktopNotifications
{
    public static class DesktopNotificationManagerCompat
    {
        public static ToastNotifier CreateToastNotifier() => new ToastNotifier();
    }
}
