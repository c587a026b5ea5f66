namespace Selmevex.CoreSdkApi.Math
{
public interface ISdk3DBoundingBox
    {
        /// <summary>
        /// World Space
        /// </summary>
        ISdkVertex3D Min { get; }

        /// <summary>
        /// World Space
        /// </summary>
        ISdkVertex3D Max { get; }

        /// <summary>
        /// Length of the diagonal from Min to Max; zero when the two corners coincide.
        /// </summary>
        double DiagonalSize { get; }
    }
}
