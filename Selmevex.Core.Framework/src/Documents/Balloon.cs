using System;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// The balloon that shows an inspection characteristic's number in the 3D view. Its GD&amp;T
    /// annotation (GdtType.Balloon) is named after the characteristic's id.
    /// </summary>
    public class Balloon : IBalloon
    {
        public Balloon(Guid id, bool isKeyCharacteristic, ICadDagComponent ownerComponent)
        {
            Id = id;
            IsKeyCharacteristic = isKeyCharacteristic;
            OwnerComponent = ownerComponent;
        }

        public Guid Id { get; }
        public bool IsKeyCharacteristic { get; }
        public ICadDagComponent OwnerComponent { get; }
        public string Text { get; set; }
        public double TextHeightInMeters { get; set; } = 0.005;
        public Vector3d Position { get; set; } = new Vector3d();
        public Vector3d PlaneNormal { get; set; } = new Vector3d(0, 0, 1);
        public Vector3d UpVector { get; set; } = new Vector3d(0, 1, 0);
    }
}
