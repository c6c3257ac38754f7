/*
 * Produces an image for device pictures from three kinds of input: a DeviceImage naming a file
 * under the images directory, raw image bytes, or a relative name inside the application's
 * Resources/Images folder. Null, unrecognized input and a missing file end in the UnknownDrive.png
 * placeholder, while an empty string yields null instead. Conversion is one-way.
 */
using BelsaBex.UserFiles.OTP;
using IxviVelStudio2;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace IxviVelStudio2.Converters
{
    public class ObjectToBitmapConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            BitmapImage? bitmapImage = null;

            // 1. Új DeviceImage modell
            if (value is DeviceImage deviceImage)
            {
                try
                {
                    // Path.Combine returns deviceImage.Path unchanged if it is already rooted. If
                    // the file is missing, the bitmap stays null and the placeholder is used.
                    string fullPath = System.IO.Path.Combine(OptiToolDirectories.ImagesPath, deviceImage.Path);

                    if (File.Exists(fullPath))
                    {
                        bitmapImage = new BitmapImage(new Uri("file:///" + fullPath));
                    }
                }
                catch { }
            }
            // 2. Legacy byte[] tömb
            else if (value is byte[] byteArray && byteArray.Length > 0)
            {
                try
                {
                    bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    // OnLoad decodes the whole stream during EndInit, so decode errors surface
                    // inside this try and the image no longer needs the stream afterwards.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = new MemoryStream(byteArray);
                    bitmapImage.EndInit();
                }
                catch { }
            }
            else if (value is string relativePath)
            {
                if (string.IsNullOrEmpty(relativePath)) return null;
                try
                {
                    bitmapImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/" + relativePath));
                }
                catch { }
            }

            return bitmapImage ?? new BitmapImage(new Uri("pack://application:,,,/Resources/Images/UnknownDrive.png"));
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
