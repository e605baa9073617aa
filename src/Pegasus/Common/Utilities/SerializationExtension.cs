using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using DataVectorInterfaces;
using DataVectorOperations;
using NServiceKit.Text;
using Pegasus.Backend.Core.DataObjects;

namespace Pegasus.Common.Utilities
{
    /// <summary>
    /// Reads and writes the stored forms of blobs, data vectors and quant results. A blob's bytes
    /// are the UTF-8 of its JSV text, so they also read as text; its values come back as text.
    /// </summary>
    public static class SerializationExtension
    {
        /// <summary>
        /// A null dictionary gives null bytes.
        /// </summary>
        public static byte[] SerializeToBytes(this Dictionary<string, object> dictionary)
        {
            var text = dictionary.SerializeToString();
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Never returns null: bytes that hold no blob throw.
        /// </summary>
        public static Dictionary<string, object> DeserializeDictionaryFromBytes(this byte[] bytes)
        {
            var dictionary = Encoding.UTF8.GetString(bytes).DeserializeFromString<Dictionary<string, object>>();
            if (dictionary == null)
                throw new FormatException("The bytes hold no blob.");

            return dictionary;
        }

        public static T DeserializeFromString<T>(this string text)
        {
            return TypeSerializer.DeserializeFromString<T>(text);
        }

        public static string SerializeToString<T>(this T value)
        {
            return TypeSerializer.SerializeToString(value);
        }

        /// <summary>
        /// Returns null for text that is not a vector (null, empty or not a map); a vector with a
        /// malformed field throws.
        /// </summary>
        public static IDataVector DeserializeDVFromString(this string text)
        {
            if (string.IsNullOrEmpty(text) || text[0] != '{')
                return null;

            return new DataVector(text.DeserializeFromString<Dictionary<int, string>>());
        }

        /// <summary>
        /// Loads the first PARAM element of XML quant text. Other text (a JSV quant map) gives
        /// results with no groups.
        /// </summary>
        public static SpectrumResults DeSerializeSpectrumResults(this string text)
        {
            var results = new SpectrumResults();
            if (text.StartsWith("<"))
            {
                var xmldoc = new XmlDocument();
                xmldoc.LoadXml(text);
                results.LoadObject((XmlElement)xmldoc.GetElementsByTagName("PARAM").Item(0));
            }

            return results;
        }
    }
}
