namespace Pegasus.Client.Core.Infrastructure.ExperimentData
{
    /// <summary>
    /// Names shared by the experiment data.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// The group key of standards.
        /// </summary>
        public const string Standard = "STANDARD";
    }
}
