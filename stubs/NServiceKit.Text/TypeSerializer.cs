// Stand-in for NServiceKit.Text (not served by any registry here): its JSV TypeSerializer,
// handing on to ServiceStack.Text, whose JSV text is the same format.
namespace NServiceKit.Text
{
    public static class TypeSerializer
    {
        public static T DeserializeFromString<T>(string value)
        {
            return ServiceStack.Text.TypeSerializer.DeserializeFromString<T>(value);
        }

        public static string SerializeToString<T>(T value)
        {
            return ServiceStack.Text.TypeSerializer.SerializeToString(value);
        }
    }
}
