namespace Selmevex.CoreSdkApi.Math
{
    /// <summary>
    /// A vertex of SDK geometry, in two or three dimensions.
    /// </summary>
    public interface ISdkVertex
    {
    }
}
