namespace KSecure
{
    /// <summary>
    /// Fixed values shared with the server.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// The fixed key of iOS-form replies.
        /// </summary>
        public const string IOSEXCHANGE = "KSecure.IOSExchange.2026";
    }
}
