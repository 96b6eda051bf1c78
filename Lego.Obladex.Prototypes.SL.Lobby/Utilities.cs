using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System;
namespace Lego.Obladex.Prototypes.SL.Lobby
{
    /// <summary>
    /// generic utility class will have Utilities that can be used by the Obladex for different scenarios
    /// </summary>
    public static class Utilities
    {
        #region generic methods

        /// <summary>
        /// this method creates the bitmap image for the given image path
        /// </summary>
        /// <param name="imgPath"></param>
        /// <returns></returns>
        public static BitmapImage CreateImage(string imgPath)
        {
            BitmapImage bitmapImage = null;
            // Returns null when the path is null or empty, or out of browser names no existing file,
            // so callers must accept a missing image.
            if (string.IsNullOrEmpty(imgPath) || (Application.Current.IsRunningOutOfBrowser && !File.Exists(imgPath)))
            {
                return bitmapImage;
            }
            // Out of browser, the file is read into memory and decoded from there; in the browser,
            // the path is treated as a URI, relative or absolute, instead.
            if (Application.Current.IsRunningOutOfBrowser)
            {
                // Slashes are turned into the platform separator so the file APIs accept paths
                // written in URI style.
                imgPath = imgPath.Replace('/', Path.DirectorySeparatorChar);
                var contents = File.ReadAllBytes(imgPath);
                using (var memoryStream = new MemoryStream(contents, 0, contents.Length))
                {
                    bitmapImage = new BitmapImage();
                    bitmapImage.SetSource(memoryStream);
                }
            }
            else
            {
                bitmapImage = new BitmapImage(new Uri(imgPath, UriKind.RelativeOrAbsolute));
            }

            return bitmapImage;
        }

        public static byte[] GetImageBytes(string imgPath)
        {
            byte[] pngBytes = null;

            // Bytes are returned only when running out of browser; in the browser the result is
            // always null.
            if (string.IsNullOrEmpty(imgPath))
            {
                return pngBytes;
            }

            if (Application.Current.IsRunningOutOfBrowser)
            {
                imgPath = imgPath.Replace('/', Path.DirectorySeparatorChar);
                pngBytes = File.ReadAllBytes(imgPath);
            }

            return pngBytes;
        }

        #endregion generic methods
    }
}
