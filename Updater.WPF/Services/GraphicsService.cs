/*
 * Draws the tray icon in three states. With no count, or a count of zero or less, it gives the
 * plain resource icon. A positive count becomes a red badge, and the "not connected" state becomes
 * an orange "!" badge. Each badge is drawn over the icon on a bitmap and turned into an Icon
 * through a temporary HICON, which is cloned and then destroyed.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Updater.WPF.Properties;

namespace Updater.WPF.Services
{
    /// <summary>
    /// Draws the tray icons on Resources.TrayIcon.
    /// </summary>
    public static class GraphicsService
    {
        /// <summary>
        /// The update count as a badge; the plain icon for none.
        /// </summary>
        public static Icon DrawNumber(int? i_Count)
        {
            // GetValueOrDefault turns null into 0, so null, zero and negative counts all give the
            // plain icon.
            if (i_Count.GetValueOrDefault() <= 0)
                return Resources.TrayIcon;

            // For example, 7 shows "7" and 150 shows "99+". Null cannot reach this line.
            return DrawBadge(i_Count > 99 ? "99+" : i_Count.ToString(), Color.Red);
        }

        /// <summary>
        /// A "!" mark: not connected.
        /// </summary>
        public static Icon DrawBang() => DrawBadge("!", Color.Orange);

        private static Icon DrawBadge(string i_Text, Color i_Color)
        {
            using (var trayIcon = Resources.TrayIcon)
            using (var bitmap = new Bitmap(trayIcon.Width, trayIcon.Height))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var badge = new SolidBrush(i_Color))
            using (var font = new Font(FontFamily.GenericSansSerif, bitmap.Height * 0.45f, FontStyle.Bold, GraphicsUnit.Pixel))
            using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.DrawIcon(trayIcon, 0, 0);
                // The circle starts at 35% of each side and spans 65%, so it fills the lower-right
                // corner. On a 16×16 icon it runs from 5.6 to 16 px, with 7.2 px text.
                var area = new RectangleF(bitmap.Width * 0.35f, bitmap.Height * 0.35f, bitmap.Width * 0.65f, bitmap.Height * 0.65f);
                graphics.FillEllipse(badge, area);
                graphics.DrawString(i_Text, font, Brushes.White, area, format);

                // Icon.FromHandle does not own the handle: keep a copy and free the handle.
                var handle = bitmap.GetHicon();
                try
                {
                    return (Icon)Icon.FromHandle(handle).Clone();
                }
                finally
                {
                    // Without this call, every badge redraw would leak one GDI icon handle.
                    DestroyIcon(handle);
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr i_Handle);
    }
}
