namespace MitaTo
{
    /// <summary>
    /// Base address of the local web files that the HTML pages link to; the platform gives it.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
