namespace Selmevex.Core.Framework.Primitives
{
   /// <summary>
   /// Values are stored as a byte and are numbered explicitly, so their order can change without
   /// changing stored values.
   /// </summary>
   public enum GroupType : byte
   {
      /// <summary>
      /// Person did not specify a group type
      /// </summary>
      Unknown = 0,
      /// <summary>
      /// General
      /// </summary>
      General = 1,
      /// <summary>
      /// Viewed in Adobe just like any other data, not clippable
      /// </summary>
      TextString = 2,
      /// <summary>
      /// Viewed in Adobe just like any other data, but we cross-section the GD&T 
      /// </summary>
      ClippableGdt = 3,
      /// <summary>
      /// The group's entity id names the face or edge it was made from
      /// </summary>
      GROUP_SPECIFIED = 4,
      /// <summary>
      /// Made by Primitives itself (NewOrReusePrimitiveGroup with a line font)
      /// </summary>
      Primitives = 5,
      /// <summary>
      /// Appended for the NX format: the group's entity id names the CAD feature (a curve) it was made from
      /// </summary>
      Feature = 6,
   };
}
