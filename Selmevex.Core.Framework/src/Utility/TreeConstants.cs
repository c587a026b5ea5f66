/*
 * Key strings for a post-delete use count, face and polygon counts, and a sticker flag; each value
 * matches its constant's name.
 */
using System.Security.Cryptography;

namespace Selmevex.Core.Framework.Utility
{
    public static class TreeConstants
    {
        public const string PostDeleteUseCount = "PostDeleteUseCount";
        public const string FaceCount = "FaceCount";
        public const string PolygonCount = "PolygonCount";

        public const string HasSticker = "HasSticker";
    }
}
