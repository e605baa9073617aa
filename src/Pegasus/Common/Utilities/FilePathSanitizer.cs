using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Pegasus.Common.Utilities
{
    public static class FilePathSanitizer
    {
        /// <summary>
        /// Replaces every character not allowed in a file name or path with '_' and drops characters outside the Basic Multilingual Plane (emoji).
        /// </summary>
        public static string RemoveIllegalCharFromFileName(string fileName)
        {
            foreach (char c in Path.GetInvalidFileNameChars().Union(Path.GetInvalidPathChars()))
            {
                fileName = fileName.Replace(c, '_');
            }

            return Regex.Replace(fileName, @"\p{Cs}", "");
        }
    }
}
