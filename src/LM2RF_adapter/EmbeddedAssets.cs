using System.IO;
using System.Text;

namespace LM2RF_adapter
{
    /// <summary>
    /// Data files embedded in the assembly under their own file names, such as "LensCatalog.json".
    /// </summary>
    internal static class EmbeddedAssets
    {
        /// <summary>
        /// The file's UTF-8 text, or null when no file of that name is embedded.
        /// </summary>
        public static string ReadAllText(string fileName)
        {
            using (Stream stream = typeof(EmbeddedAssets).Assembly.GetManifestResourceStream(fileName))
            {
                if (stream == null) return null;
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
