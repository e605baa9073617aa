using CalraLio.Client.Core.Domain.Importer;

namespace Pegasus.Common.Utilities
{
    public static class FilePathSanitizer
    {
        /// <summary>
        /// Replaces every character not allowed in a file name or path with '_' and drops characters outside the Basic Multilingual Plane (emoji).
        /// </summary>
        public static string RemoveIllegalCharFromFileName(string fileName)
        {
            return Transformer.RemoveIllegalCharFromFileName(fileName);
        }
    }
}
