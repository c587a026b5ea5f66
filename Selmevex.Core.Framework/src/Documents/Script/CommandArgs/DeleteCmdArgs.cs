/*
 * Holds a single deletion action: which entity it targets (by fingerprint), the deletion mode, and
 * a size threshold, all kept as attributes of the action element. The two fingerprint methods let
 * the product refresh or complete the stored fingerprint in place. Reading and writing are
 * symmetric: the catalog turns the fingerprint into text on write and back on read.
 */
using System;
using System.Globalization;
using System.Xml;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Fingerprints;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script.CommandArgs
{
    /// <summary>
    /// The deletion of one entity (an occurrence, an instance, or a GD&amp;T or other child).
    /// In a recipe: Action fingerprint="..." deleteAction="..." sizeThreshold="...".
    /// </summary>
    [Serializable]
    public class DeleteCmdArgs : CadCommandArgs, IDeleteCmdArgs
    {
        public DeleteCmdArgs(string commandName) : base(commandName)
        {
        }

        public ICoreFingerprint Fingerprint { get; set; }

        /// <summary>
        /// DELETE stays when the recipe has no deleteAction attribute.
        /// </summary>
        public EPartDeletionMode DeleteAction { get; set; } = EPartDeletionMode.DELETE;

        /// <summary>
        /// The size (bounding box diagonal, in metres) a size-based deletion compares with.
        /// </summary>
        public double SizeThreshold { get; set; }

        public int PrimaryId => -1;

        /// <summary>
        /// A second deletion of the same entity replaces the first.
        /// </summary>
        public override bool Matches(ICommandArgs arg) =>
            base.Matches(arg) || (arg is IDeleteCmdArgs other && arg.CommandName == CommandName && Equals(other.Fingerprint, Fingerprint));

        /// <summary>
        /// A fingerprint that is not a CoreFingerprint, or a null result from the call, leaves the
        /// current fingerprint in place.
        /// </summary>
        public void FixFingerprintEntityIds(ICadProduct cadProduct) => Fingerprint = (Fingerprint as CoreFingerprint)?.FixFingerprintEntityIds(cadProduct) ?? Fingerprint;

        public void AddMissingFingerprintInformation(ICadProduct cadProduct) => Fingerprint = (Fingerprint as CoreFingerprint)?.AddMissingFingerprintInformation(cadProduct) ?? Fingerprint;

        protected override void ReadXmlAttributes(XmlReader reader, IFingerprintCatalog fingerprintCatalog)
        {
            string fingerprint = reader.GetAttribute("fingerprint");
            // A missing attribute leaves Fingerprint null; otherwise the catalog turns the
            // attribute text back into a fingerprint.
            Fingerprint = fingerprint == null ? null : fingerprintCatalog.GetFingerprint(fingerprint);
            string deleteAction = reader.GetAttribute("deleteAction");
            if (deleteAction != null)
                DeleteAction = (EPartDeletionMode)Enum.Parse(typeof(EPartDeletionMode), deleteAction);
            string sizeThreshold = reader.GetAttribute("sizeThreshold");
            if (sizeThreshold != null)
                SizeThreshold = double.Parse(sizeThreshold, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        protected override void WriteXmlContent(XmlWriter writer, IFingerprintCatalog fingerprintCatalog)
        {
            if (Fingerprint != null)
                writer.WriteAttributeString("fingerprint", fingerprintCatalog.AddToOrUpdateCatalog(Fingerprint));
            writer.WriteAttributeString("deleteAction", DeleteAction.ToString());
            // The round-trip "R" format writes text that parses back to exactly the same double.
            writer.WriteAttributeString("sizeThreshold", SizeThreshold.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
