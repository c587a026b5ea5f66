using System;

namespace Selmevex.Core.Framework.Formats
{
  /// <summary>
  /// A representation of the data that needs to be filled in to present an MBE-Web component
  /// </summary>
  /// 
  public class MbeWebComponent
  {
    /// <summary>
    /// The name of the component. This would mirror the file name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The type of document this will be being either glb, jpeg, png, pdf, etc...
    /// </summary>
    public MbeWebComponentType Type { get; }

    /// <summary>
    /// The id of the component. This is the id that would have been generated on public upload and
    /// is the id that will be reused in the generated web content.
    /// </summary>
    public string Id { get; }

    /// <summary>
    /// The action id. This has no functional value and was added to help work around a file caching error
    /// </summary>
    public int ActionId { get; }

    /// <summary>
    /// The json payload containing definition to the custom component
    /// </summary>
    public string Json { get; set; }

    /// <summary>
    /// Create a new MBE-Web component item describing the data needed to render a viewer
    /// </summary>
    /// <param name="name">Name of the component that can be rendered</param>
    /// <param name="type">Type of the component</param>
    /// <param name="id">Id of the component</param>
    /// <param name="actionId">The action id</param>
    public MbeWebComponent(string name, MbeWebComponentType type, string id, int actionId)
    {
      Name = name;
      Type = type;
      Id = id;
      ActionId = actionId;
    } // End of MbeWebComponent

    /// <summary>
    /// Maps a component type to the category string it is given. All image formats give "image",
    /// and File and FileAttachment both give "file". Any type not listed throws.
    /// </summary>
    public static string GetComponentType(MbeWebComponentType type)
    {
      switch (type)
      {
        case MbeWebComponentType.DocumentPdf:
          return "document";
        case MbeWebComponentType.ModelGltf:
          return "model";
        case MbeWebComponentType.Video:
          return "video";
        case MbeWebComponentType.ImageJpeg:
          return "image";
        case MbeWebComponentType.ImagePng:
          return "image";
        case MbeWebComponentType.ImageTiff:
          return "image";
        case MbeWebComponentType.Table:
          return "table";
        case MbeWebComponentType.File:
          return "file";
        case MbeWebComponentType.FileAttachment:
          return "file";
        case MbeWebComponentType.Data:
          return "data";
        default:
          throw new Exception("Unsupported Selmevex Collaborate component type.");
      }
    } // End of GetComponentType()

  } // End of MbeWebComponent
}
