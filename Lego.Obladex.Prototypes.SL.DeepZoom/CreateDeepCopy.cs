/*
 * Extension method that clones any data-contract-serializable object by writing it to memory with
 * DataContractSerializer and reading a fresh instance back.
 */
namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    using System.IO;
    using System.Runtime.Serialization;

    public static class CreateDeepCopy
    {
      public static T DeepCopy<T>(this T objectToCopy)
      {
        var dcs = new DataContractSerializer(typeof(T));
        using (var ms = new MemoryStream()) {
          dcs.WriteObject(ms, objectToCopy);
          // The stream must be rewound after writing, or ReadObject would start at its end and
          // find nothing to read.
          ms.Position = 0;
          return (T)dcs.ReadObject(ms);
        }
      }
    }
}
