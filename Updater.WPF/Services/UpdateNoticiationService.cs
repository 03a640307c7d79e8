/*
 * Shows Windows toast notifications for package updates and keeps at most one toast per package
 * from this session. Each package gets a lasting numeric id, stored in Settings under its identity
 * and handed out from a counter. A toast already shown for that id is removed from the history
 * before the new one appears. The toast's logo is drawn from the package icon and written as a
 * JPEG into an icon cache on the UI thread. Initialize must run first: without an app id
 * CreateToast does nothing, and on app exit the whole group is cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Cannoli.Services.Services;
using Cannoli.UniversalSettings;
using GarrolorUpdater.Models;
using GarrolorUpdater.Models.Converters;
using Windows.Data.Xml.Dom;
using Windows.UI.Notifications;
using DesktopNotifications;
using Microsoft.Toolkit.Uwp.Notifications;
using NLog;
using Updater.WPF.Properties;
using Brushes = System.Windows.Media.Brushes;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using Path = System.IO.Path;

namespace Updater.WPF.Services
{
    public static class UpdateNoticiationService
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        static string _appId;
        static readonly string NotificationGroupId = "UniversalUpdater";
        /// <summary>
        /// Keyed by toast id. It is filled only after a successful Show and is not saved, so it
        /// holds only toasts shown since the app started.
        /// </summary>
        public static readonly Dictionary<int, AppPackage> PastNotificationAppPackages = new Dictionary<int, AppPackage>();

        public static void Initialize(string i_AppId)
        {
            _appId = i_AppId;
            Application.Current.Exit += (i_Sender, i_Args) => ToastNotificationManager.History.RemoveGroup(NotificationGroupId, _appId);
        }

        public static void CreateToast(AppPackage i_AppPackage)
        {
            if (_appId.IsNullOrEmpty())
                return;

            // Example: with the counter at 4, nextId is 5. A new package stores 5 and the counter
            // moves to 5. A package already stored as 2 keeps 2, and the counter stays at 4.
            int nextId = Settings.Get("ToastIdStart", 0) + 1;
            // Slashes in the identity become dots to form the setting key. The icon file name uses
            // underscores instead.
            int packageId = Settings.Get(i_AppPackage.Identity.Replace("/", "."), nextId);

            // A toast from this session for the same id is removed first. Its dictionary entry
            // goes only if that removal succeeds.
            if (PastNotificationAppPackages.ContainsKey(packageId))
            {
                try
                {
                    ToastNotificationManager.History.Remove(packageId.ToString(), NotificationGroupId, _appId);
                    Logger.Debug("Toast removed");
                    PastNotificationAppPackages.Remove(packageId);
                }
                catch
                {
                    Logger.Debug("Toast not found");
                }
            }
            else
            {
                // Only a newly issued id moves the counter; a known package's stored id is lower.
                // The counter goes back to 0 when it reaches Int32.MaxValue, so the next +1 does
                // not overflow.
                if (packageId == nextId)
                    Settings.Set("ToastIdStart", packageId == Int32.MaxValue ? 0 : packageId);
                Settings.Set(i_AppPackage.Identity.Replace("/", "."), packageId);
                Settings.Save();
            }

            var iconName = $"IconCache\\{i_AppPackage.Identity.Replace("/", "_")}.jpg".ToAppDataFilename();

            // Drawing uses WPF elements, so the icon is rendered on the UI thread.
            WindowService.RunOnUi(() =>
            {
                CreateIconCache(i_AppPackage, iconName);
                return true;
            });

            try
            {
                var toastContent = new ToastContent
                {
                    Launch = $"action=update&appPackage={i_AppPackage.Identity}",
                    Visual = new ToastVisual
                    {
                        BindingGeneric = new ToastBindingGeneric
                        {
                            AppLogoOverride = new ToastGenericAppLogo
                            {
                                Source = $"file://{iconName}",
                                HintCrop = ToastGenericAppLogoCrop.Circle
                            },
                            Children =
                            {
                                new AdaptiveText
                                {
                                    Text = i_AppPackage.DisplayName,
                                    HintMaxLines = 1
                                },

                                new AdaptiveText
                                {
                                    Text = string.Format(Resources.UpdateNoticiationService_CreateToast_New_build___0___available_for_download_, i_AppPackage.DownloadInfo.RemoteVersion)
                                },

                                new AdaptiveText
                                {
                                    Text = i_AppPackage.DownloadInfo.RemoteReleaseNotes
                                },

                                new AdaptiveText
                                {
                                    Text = Resources.UpdateNoticiationService_CreateToast_Click_to_install
                                }
                            }
                        }
                    }
                };

                var xml = new XmlDocument();
                xml.LoadXml(toastContent.GetContent());

                // The tag is the package id as text, which the Remove call above matches. The
                // shared group lets the exit handler from Initialize clear every toast at once.
                var toast = new ToastNotification(xml)
                {
                    Tag = packageId.ToString(),
                    Group = NotificationGroupId,
                };

                DesktopNotificationManagerCompat.CreateToastNotifier().Show(toast);

                // Add throws for a key that is already present. That error is caught and logged
                // below like any other.
                PastNotificationAppPackages.Add(packageId, i_AppPackage);
            }
            catch (Exception exc)
            {
                Logger.Error(exc);
            }
        }

        static void CreateIconCache(AppPackage i_AppPackage, string i_IconName)
        {
            var iconConverter = new StringToDrawingBrushConverter();

            // A 96 by 96 rectangle at 96 dpi gives a scale of 1, so the cached logo is 96 by 96
            // pixels.
            ConvertToJpeg(new Rectangle
            {
                Height = 96,
                Width = 96,
                Fill = (DrawingBrush) iconConverter.Convert(i_AppPackage.Icon, typeof(String), null, CultureInfo.CurrentCulture)
            }, i_IconName, 96);
        }

        static void ConvertToJpeg(UIElement i_UiElement, string i_IconFilename, double i_Resolution)
        {
            // The JPEG bytes are carried as Latin-1 text, which maps each byte to one character
            // and back unchanged; the write must always use the same encoding as CreateJpeg.
            var jpegString = CreateJpeg(ConvertToBitmap(i_UiElement, i_Resolution));

            // A null file name skips writing, and the encoded image is thrown away.
            if (i_IconFilename != null)
            {
                try
                {
                    if (!Directory.Exists(Path.GetDirectoryName(i_IconFilename)))
                        Directory.CreateDirectory(Path.GetDirectoryName(i_IconFilename));

                    using (var fileStream = File.Create(i_IconFilename))
                    {
                        using (var streamWriter = new StreamWriter(fileStream, Encoding.GetEncoding(28591)))
                        {
                            streamWriter.Write(jpegString);
                            streamWriter.Close();
                        }

                        fileStream.Close();
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(exc);
                }
            }
        }

        static string CreateJpeg(RenderTargetBitmap i_Bitmap)
        {
            var imageEncoder = new JpegBitmapEncoder();
            imageEncoder.Frames.Add(BitmapFrame.Create(i_Bitmap));

            using (var memoryStream = new MemoryStream())
            {
                imageEncoder.Save(memoryStream);
                // The encoder leaves the stream at its end, so it is moved back to the start
                // before being read.
                memoryStream.Seek(0, SeekOrigin.Begin);

                string imageData;
                using (var streamReader = new StreamReader(memoryStream, Encoding.GetEncoding(28591)))
                {
                    imageData = streamReader.ReadToEnd();
                    streamReader.Close();
                }

                memoryStream.Close();

                return imageData;
            }
        }

        static RenderTargetBitmap ConvertToBitmap(UIElement i_UiElement, double i_Resolution)
        {
            // Example: a resolution of 96 gives scale 1. A resolution of 192 doubles the pixel
            // size and sets 192 dpi, so the size in device-independent units stays the same.
            var scale = i_Resolution / 96;

            // The element is not part of any window, so Measure and Arrange must run before Render
            // to give it a size and layout.
            i_UiElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

            var desiredSize = i_UiElement.DesiredSize;
            var rect = new Rect(desiredSize);

            i_UiElement.Arrange(rect);

            var bitmapSource = new RenderTargetBitmap((int)(scale * rect.Width), (int)(scale * rect.Height), scale * 96, scale * 96, PixelFormats.Default);
            bitmapSource.Render(i_UiElement);

            return bitmapSource;
        }
    }
}
