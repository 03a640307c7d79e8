// Stand-in for Cannoli's message-box service (the Cannoli UI framework, which no registry
// serves), shown with WPF's MessageBox.
using System.Windows;
using Cannoli.Services.MessageBox.Types;

namespace Cannoli.Services.MessageBox
{
    /// <summary>
    /// Modal message boxes, shown on the application's UI thread from any thread.
    /// </summary>
    public class MessageBoxService
    {
        public DialogResults ShowError(string i_Message, string i_Caption = null, DialogIcons? i_Icon = null) =>
            Show(i_Message, i_Caption, MessageBoxButton.OK, i_Icon ?? DialogIcons.Error);

        public DialogResults ShowWarning(string i_Message) => Show(i_Message, null, MessageBoxButton.OK, DialogIcons.Warning);

        /// <param name="i_Owner">The window the box belongs to; null for none.</param>
        public DialogResults ShowYesNo(string i_Message, string i_Caption, DialogIcons i_Icon, Window i_Owner = null) =>
            Show(i_Message, i_Caption, MessageBoxButton.YesNo, i_Icon, i_Owner);

        public DialogResults ShowOkCancel(string i_Message, string i_Caption, DialogIcons i_Icon) =>
            Show(i_Message, i_Caption, MessageBoxButton.OKCancel, i_Icon);

        private static DialogResults Show(string i_Message, string i_Caption, MessageBoxButton i_Buttons, DialogIcons i_Icon, Window i_Owner = null)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
                return dispatcher.Invoke(() => Show(i_Message, i_Caption, i_Buttons, i_Icon, i_Owner));

            var image = i_Icon == DialogIcons.Question ? MessageBoxImage.Question
                : i_Icon == DialogIcons.Warning ? MessageBoxImage.Warning
                : i_Icon == DialogIcons.Error ? MessageBoxImage.Error
                : MessageBoxImage.Information;
            var result = i_Owner == null
                ? System.Windows.MessageBox.Show(i_Message, i_Caption ?? string.Empty, i_Buttons, image)
                : System.Windows.MessageBox.Show(i_Owner, i_Message, i_Caption ?? string.Empty, i_Buttons, image);
            switch (result)
            {
                case MessageBoxResult.OK: return DialogResults.Ok;
                case MessageBoxResult.Cancel: return DialogResults.Cancel;
                case MessageBoxResult.Yes: return DialogResults.Yes;
                case MessageBoxResult.No: return DialogResults.No;
                default: return DialogResults.None;
            }
        }
    }
}
