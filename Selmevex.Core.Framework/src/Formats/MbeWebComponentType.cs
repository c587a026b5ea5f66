/*
 * Kinds of component that AddComponent can add to a web content item.
 */
namespace Selmevex.Core.Framework.Formats
{
   public enum MbeWebComponentType
   {
      DocumentPdf,
      ModelGltf,
      Video,
      ImageJpeg,
      ImagePng,
      ImageTiff,
      Url,
      Table,
      Directory,
      File,
      FileAttachment,
      Data,
   }
}
