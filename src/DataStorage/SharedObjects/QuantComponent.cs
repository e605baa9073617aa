namespace DataStorage.SharedObjects
{
    /// <summary>
    /// A component that a chemometric method quantifies.
    /// </summary>
    public class QuantComponent
    {
        public string ComponentName { get; set; }
    }
}
