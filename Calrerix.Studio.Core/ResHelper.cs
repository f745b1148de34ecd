/*
 * Loads text or XML by URI. Each method first tries the WPF application resource stream and, if
 * that fails, falls back to treating the same string as a file path or location.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml;

namespace Calrerix.Studio.Core
{
    /// <summary>
    /// Provides functionality for work with resources.
    /// </summary>
    public class ResHelper
    {
        /// <summary>
        /// Загружает текст из ресурса или, при неудаче, из файла.
        /// </summary>
        public static string LoadText(string fileUri)
        {
            var fileName = new Uri(fileUri, UriKind.RelativeOrAbsolute);
            try
            {
                // Any exception in this block, such as a resource that cannot be found, sends
                // control to the file fallback below.
                using (var stream = new StreamReader(Application.GetResourceStream(fileName).Stream, Encoding.UTF8))
                {
                    return stream.ReadToEnd();
                }
            }
            catch
            {
                // The original string is read as a file path, so a missing file throws to the
                // caller.
                return File.ReadAllText(fileUri);
            }
        }

        /// <summary>
        /// Loads XML-file using URI.
        /// </summary>
        public static XmlDocument LoadXml(string xmlFileUri)
        {
            var doc = new XmlDocument();

            var uri = new Uri(xmlFileUri, UriKind.RelativeOrAbsolute);
            try
            {
                var uriInfo = Application.GetResourceStream(uri);
                try
                {
                    doc.Load(uriInfo.Stream);
                }
                finally
                {
                    // The stream is closed whether or not parsing succeeded.
                    uriInfo.Stream.Close();
                    uriInfo.Stream.Dispose();
                }
            }
            catch(XmlException ex)
            {
                // Malformed XML in a resource that was found is rethrown instead of being retried
                // as a file.
                throw ex;
            }
            catch
            {
                // XmlDocument.Load(string) opens the string as a file path or URL.
                doc.Load(xmlFileUri);
            }
            return doc;
        }
    }
}
