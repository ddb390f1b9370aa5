/*
 * Reads the embedded resource "PinyinFile.js" from this assembly as text.
 */
namespace WELTETIA.ePinyin.Properties
{
    internal class Resources
    {
        internal static string PinyinFile
        {
            get
            {
                // Each access reads the resource again. Nothing is cached.
                using (System.IO.StreamReader reader = new System.IO.StreamReader(typeof(Resources).Assembly.GetManifestResourceStream("PinyinFile.js")))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
