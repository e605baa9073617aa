namespace Pegasus.Client.Core.Infrastructure
{
    /// <summary>
    /// Settings of the client that the domain classes read. The host program may change them at start.
    /// </summary>
    public static class GlobalSettings
    {
        /// <summary>
        /// Key of the AES encryption of exported .ned files: 32 characters (a 256-bit key).
        /// </summary>
        public static string AesKey { get; set; } = "Pegasus-Client-Data-Export-Key-1";
    }
}
