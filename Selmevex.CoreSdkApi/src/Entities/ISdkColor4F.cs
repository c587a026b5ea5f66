namespace Selmevex.CoreSdkApi.Entities
{
    /// <summary>
    /// This interface represents a 4-floats RGBA color.
    /// </summary>
    /// <remarks>
    /// This interface should not be implemented by other classes, it is provided as a way 
    /// to exchange information with the host application in form of an immutable object 
    /// structure, by way of the default implementation provided.
    /// </remarks>
    public interface ISdkColor4F
    {
        float R { get; }

        float G { get; }

        float B { get; }

        float A { get; }
    }
}
