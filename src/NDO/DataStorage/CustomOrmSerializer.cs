using System.Text;

namespace NDO.DataStorage
{
    /// <summary>
    /// Turns a stored blob back into its text form.
    /// </summary>
    public class CustomOrmSerializer
    {
        public string SerializeToString(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }
    }
}
