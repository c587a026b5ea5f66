/*
 * Keeps a private copy of a part's b-rep bytes together with the faces found in that geometry. The
 * constructor stores the bytes through AddBrepData. The face list is filled by SetFaceData, which
 * keeps one face per pid, or by AddFace, which appends without checking. Lookups scan the list in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The exact geometry bytes of a part, as the kernel wrote them, with the b-rep faces.
    /// </summary>
    [Serializable]
    public class CadDocSharableBrepData : CadDocSharableHeavyData, ICadSharableBrepData
    {
        private readonly List<ICadFace> faces = new List<ICadFace>();
        /// <summary>
        /// Starts empty rather than null, so GetBrepData never hands out a null array.
        /// </summary>
        private byte[] data = new byte[0];
        private int size;

        public CadDocSharableBrepData(ICadPart ownerPart, string processKey, byte[] brepData, int dataSize)
            : base(ownerPart, processKey)
        {
            AddBrepData(brepData, dataSize);
        }

        public void GetBrepData(out byte[] brepData, out int dataSize)
        {
            // Hands out the stored array itself, not a copy, so a caller that writes into it
            // changes this object's data.
            brepData = data;
            dataSize = size;
        }

        /// <summary>
        /// Replaces the stored bytes with the first dataSize bytes given.
        /// </summary>
        public void AddBrepData(byte[] brepData, int dataSize)
        {
            // Copying into a fresh array means later changes to the caller's buffer do not reach
            // this object. A null buffer leaves dataSize zero bytes, and a dataSize larger than
            // the buffer makes Array.Copy throw.
            data = new byte[dataSize];
            if (brepData != null)
                System.Array.Copy(brepData, data, dataSize);
            size = dataSize;
        }

        public int FaceCount => faces.Count;

        public void SetFaceData(BrepFaceData faceData, ICadPart ownerPart)
        {
            // Removing any face with the same pid first keeps pids unique, so a repeated pid
            // replaces the old face instead of adding a second one.
            faces.RemoveAll(f => f.FacePid == faceData.FacePid);
            faces.Add(new CadDocBrepFace(ownerPart, Id, faceData.FacePid, faceData.Signature, faceData.HasColorAttribute, faceData.Color));
        }

        public IEnumerable<ICadFace> GetFaces() => faces;

        public IList<ICadFace> FindFacesByFingerprint(ICoreFingerprint faceFingerprint)
        {
            // Equals is called on the given fingerprint, so passing null throws; faces with a
            // different fingerprint are skipped.
            return faces.Where(f => faceFingerprint.Equals(f.Fingerprint)).ToList();
        }

        public ICadFace FindFaceByPid(int facePid)
        {
            return faces.FirstOrDefault(f => f.FacePid == facePid);
        }

        public void AddFace(ICadFace face)
        {
            faces.Add(face);
        }

        public void ClearFaces()
        {
            faces.Clear();
        }

        /// <summary>
        /// Returns the first face in list order. A face replaced through SetFaceData moves to the
        /// end, so it is no longer first.
        /// </summary>
        public ICadFace GetFirstAddedFace() => faces.FirstOrDefault();
    }
}
