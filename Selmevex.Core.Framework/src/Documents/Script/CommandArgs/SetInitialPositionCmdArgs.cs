/*
 * Stores the fingerprint of one instance and the transform it should start with, and reads and
 * writes them as attributes of the Action element. Matches lets a second entry for the same
 * instance be found as a match for the first. Clone gives the copy its own matrix.
 */
using System;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// The initial transform of one instance. In a recipe: Action fingerprint="..." transform="..."
    /// (the 16 values row by row, or I).
    /// </summary>
    [Serializable]
    public class SetInitialPositionCmdArgs : CadCommandArgs, ISetInitialPositionCmdArgs
    {
        public SetInitialPositionCmdArgs(string commandName) : base(commandName)
        {
        }

        public ICoreFingerprint Fingerprint { get; set; }

        /// <summary>
        /// Starts as a new matrix that reading fills in place, so an absent transform attribute
        /// leaves it as it was.
        /// </summary>
        public Matrix4x4 Transform { get; set; } = new Matrix4x4();

        public int PrimaryId => -1;

        /// <summary>
        /// A second position of the same instance replaces the first.
        /// </summary>
        public override bool Matches(ICommandArgs arg) =>
            base.Matches(arg) || (arg is ISetInitialPositionCmdArgs other && arg.CommandName == CommandName && Equals(other.Fingerprint, Fingerprint));

        public override ICommandArgs Clone()
        {
            var clone = (SetInitialPositionCmdArgs)base.Clone();
            // Copies the matrix so that changing the clone's transform doesn't change this entry's
            // transform.
            clone.Transform = new Matrix4x4(Transform);
            return clone;
        }

        /// <summary>
        /// Only a CoreFingerprint is fixed. Otherwise, or on a null result, the fingerprint stays
        /// as it was.
        /// </summary>
        public void FixFingerprintEntityIds(ICadProduct cadProduct) => Fingerprint = (Fingerprint as CoreFingerprint)?.FixFingerprintEntityIds(cadProduct) ?? Fingerprint;

        public void AddMissingFingerprintInformation(ICadProduct cadProduct) => Fingerprint = (Fingerprint as CoreFingerprint)?.AddMissingFingerprintInformation(cadProduct) ?? Fingerprint;

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            string fingerprint = reader.GetAttribute("fingerprint");
            // A missing attribute clears the fingerprint, and a null fingerprint is then left out
            // when writing.
            Fingerprint = fingerprint == null ? null : fingerprintCatalog.GetFingerprint(fingerprint);
            string transform = reader.GetAttribute("transform");
            if (transform != null)
                Transform.FromString(transform);
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            if (Fingerprint != null)
                writer.WriteAttributeString("fingerprint", fingerprintCatalog.AddToOrUpdateCatalog(Fingerprint));
            writer.WriteAttributeString("transform", Transform.ToString());
        }
    }
}
