using System;
namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Common part of the entities that form the product graph: components and instances.
    /// </summary>
    [Serializable]
    public abstract class CadDocDagBase : CadDocEntity, ICadDagBase
    {
        private string publishedName;

        protected CadDocDagBase(ICadDocument ownerCadDoc, int id)
            : base(ownerCadDoc, id)
        {
        }

        public CadGeometricSignature GeometricSignature { get; set; } = new CadGeometricSignature();

        /// <summary>
        /// The first name given is also kept as OriginalPublishedName.
        /// </summary>
        public string PublishedName
        {
            get => publishedName;
            set
            {
                publishedName = value;
                if (OriginalPublishedName == null)
                    OriginalPublishedName = value;
            }
        }

        public string OriginalPublishedName { get; private set; }

        public void ResetPublishedName(string name)
        {
            PublishedName = name;
        }

        public int Timestamp { get; private set; }

        public void UpdateTimestamp()
        {
            Timestamp++;
        }

        /// <summary>
        /// Position of this entity among the product's same-named entities of its kind, as used in
        /// its fingerprint.
        /// </summary>
        protected int NameIndex => OwnerProduct?.FindIndexOfName(this) ?? 0;
    }
}
