internal sealed partial class HttpClientHelper
{
    /// <summary>
    /// Get is first, so a helper whose method was never set sends a GET.
    /// </summary>
    public enum RequestMethod
    {
        Get,
        Post
    }
}
