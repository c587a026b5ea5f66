/*
 * Result of a pick: hit object, its owner, face pid and pick type.
 */
namespace Selmevex.Core.Framework.Toolkits
{
   public interface IRenderPickToolOutputArgs  : Utility.IOutputArgs
   {
     int ObjectId { get; }
     int OwnerId { get; }
     int FacePid { get; }
     PickType Type { get; }
   }
}
