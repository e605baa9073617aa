namespace Pegasus.Client.Core.ViewObjects
{
    /// <summary>
    /// A column of a result table: its header, its key and whether it is shown.
    /// </summary>
    public class DynamicColumn
    {
        public string HeaderText { get; set; }

        public int Order { get; set; }

        public bool IsChecked { get; set; }

        public string ColumnName { get; set; }
    }
}
