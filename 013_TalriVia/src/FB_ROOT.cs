namespace TalriVia
{
    /// <summary>
    /// Status numbers written into API responses.
    /// </summary>
    public class FB_ROOT
    {
        public const int ERROR = -1;
    }
}
