using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    /// <summary>
    /// Turns an object into XML text and back with DataContractSerializer. Both directions must use
    /// the same T.
    /// </summary>
    public static class XMLSerializer
    {

        public static string Serialize<T>(T data)
        {

            using (MemoryStream memoryStream = new MemoryStream())
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));

                serializer.WriteObject(memoryStream, data);
                // Rewinds after writing; otherwise the reader starts at the end and returns an
                // empty string.
                memoryStream.Seek(0, SeekOrigin.Begin);
                StreamReader reader = new StreamReader(memoryStream);
                return reader.ReadToEnd();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            // The text is encoded as UTF-8 bytes for the serializer. Malformed XML or a T that
            // does not match the XML makes ReadObject throw.
            using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(T));

                return (T)serializer.ReadObject(memoryStream);
            }
        }
    }
}
