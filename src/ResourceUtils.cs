/*
 * Reads resources embedded in the assembly that contains this class, as raw bytes or as decoded
 * text, and writes byte arrays to files.
 */
namespace DevExpress.Package.Installer {
    using System;
    using System.IO;
    using System.Reflection;
    using System.Text;

    public static class ResourceUtils {
        /// <summary>
        /// ASCII decoding turns every byte above 127 into a question mark.
        /// </summary>
        public static string GetResourceFileAsString(string resource) {
            byte[] data = GetResourceFileAsByte(resource);
            return new string(Encoding.ASCII.GetChars(data));
        }

        public static string GetResourceFileAsUTF8String(string resource) {
            byte[] data = GetResourceFileAsByte(resource);

            //// UTF8 w/o preamble may add preamble at the beginning of a string anyway...
            string result = new string(Encoding.UTF8.GetChars(data));
            // The UTF-8 preamble is decoded the same way and, if the text starts with it, that
            // many characters are removed, so a leading byte order mark never reaches callers.
            string preambleInString = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());
            if(result.StartsWith(preambleInString))
                result = result.Remove(0, preambleInString.Length);
            return result;
        }

        public static byte[] GetResourceFileAsByte(string resource) {
            Assembly asm = Assembly.GetExecutingAssembly();
            byte[] bytes;
            // An unknown resource name yields a null stream, which is turned into an
            // ArgumentException naming the resource.
            using(Stream stream = asm.GetManifestResourceStream(resource)) {
                if(stream == null)
                    throw new ArgumentException("Wrong resource name: " + resource);
                bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
            }
            return bytes;
        }

        /// <summary>
        /// Creates the folder if needed, overwrites any existing file of that name, and returns the
        /// combined path.
        /// </summary>
        public static string SaveByteToFile(byte[] buffer, string fileName, string destinationFolderPath) {
            if(!Directory.Exists(destinationFolderPath))
                Directory.CreateDirectory(destinationFolderPath);
            string resultFilePath = Path.Combine(destinationFolderPath, fileName);
            File.WriteAllBytes(resultFilePath, buffer);
            return resultFilePath;
        }
    }
}
