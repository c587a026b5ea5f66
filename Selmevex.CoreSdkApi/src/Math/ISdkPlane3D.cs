namespace Selmevex.CoreSdkApi.Math
{
    /// <summary>
    /// A generic plane type; this type is readonly, once you give a plane away it
    /// cannot be changed [ it's up to the caller to prevent changes ].
    /// </summary>
    public interface ISdkPlane3D
    {
        ISdkVertex3D PointOnPlane { get; }

        /// <summary>
        /// Normal vector must be normalized to unit length (magnitude of one), for
        /// certain methods like perendicular checks on 'points on plane' versus
        /// 'points behind plane'.
        /// </summary>
        ISdkVector3D NormalVector { get; }
    }
}
