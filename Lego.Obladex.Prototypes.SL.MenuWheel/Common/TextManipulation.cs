/*
 * Static text helpers. TextTrimming shortens a TextBlock's text, adding "...", until it fits a
 * target width. MeasurePixels estimates the height a caption needs when wrapped at one of two
 * fixed wheel sizes. MeasurePixels reads the static X3Editor for its font, so X3Editor must be
 * assigned before its first call.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using NationalInstruments.X3.PluginInterfaces;

namespace Lego.Obladex.Prototypes.SL.MenuWheel.Common
{
    public static class TextManipulation
    {
        public static IX3Editor X3Editor { get; set; }

        /// <summary>
        /// Returns false and leaves the text alone when it already fits. It returns true after
        /// trimming, and false if anything throws, with the exception message shown in a message
        /// box.
        /// </summary>
        public static bool TextTrimming(string fullText, ref TextBlock textBlock, double size, TextAlignment position)
        {
            try
            {
                // The ratio of target width to current width. If ActualWidth is 0 the ratio is
                // infinite, so the method returns false without trimming.
                double percentage = (size / textBlock.ActualWidth);
                //eğer kaplanacak yer boş ise fonksiyondan çık
                if (percentage > 1)
                {
                    return false;
                }

                // The starting length is scaled by the ratio. For example, 40 characters with size
                // 116 and width 232 start at 20 characters.
                Int32 s = Convert.ToInt32(Math.Floor(fullText.Length * percentage));
                string output;
                do
                {
                    // Takes s characters, then decrements s. The loop depends on ActualWidth
                    // reflecting the new text after each assignment, and it ends once the text
                    // plus "..." fits or s reaches 0.
                    output = fullText.Substring(0, s--);
                    textBlock.Text = output + "...";
                    percentage = (size / textBlock.ActualWidth);
                } while (percentage < 1 && s > 0);

                return true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the height in pixels that text would take as a bold, wrapped caption, plus 3
        /// pixels of padding. It returns 0 for null or empty text.
        /// </summary>
        public static Double? MeasurePixels(string text, int wheel)
        {
            Double? result = 0;
            //Bos karakter olusturmamak adina, bu durum kontrol edilir.
            if (String.IsNullOrEmpty(text))
            {
                return 0;
            }
            //geçici nesne olarak dinamik kullanım için Kontrolde TextBlock kullanilir
            TextBlock tempTextBlock = new TextBlock();
            tempTextBlock.FontFamily = new System.Windows.Media.FontFamily(X3Editor.GetFontFamilyStringWithFallbacks("Verdana"));
            tempTextBlock.FontWeight = FontWeights.Bold;
            tempTextBlock.Text = text;
            tempTextBlock.TextWrapping = TextWrapping.Wrap;

            // Wheel 1 sets width 116 and font 11; wheel 3 sets width 199 and font 13. Any other
            // value leaves the width unset, so the text is not wrapped to a fixed width.
            switch (wheel)
            {
                case 1:
                    {
                        tempTextBlock.Width = 116;
                        tempTextBlock.FontSize = 11;
                        break;
                    }
                case 3:
                    {
                        tempTextBlock.Width = 199;
                        tempTextBlock.FontSize = 13;
                        break;
                    }
            }

            result = tempTextBlock.ActualHeight + 3;

            tempTextBlock = null;

            return result;
        }
    }
}
