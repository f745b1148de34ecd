/*
 * JSON form of a template resource: raw bytes, content type, file name, timestamp, UID and
 * language, filled from a TemplateResource by FromData, which returns null for null input.
 */
using System;
using Calrerix.Forms.Render.FormServer.Data;

namespace Calrerix.Forms.Render.FormServer.Services.REST.Models
{
    internal class ResourceStructure
    {
        public byte[] ResourceData { get; set; }
        public string ContentType { get; set; }
        public string FileName { get; set; }
        public DateTime? Timestamp { get; set; }
        public Guid Uid { get; set; }
        public LanguageStructure Language { get; set; }

        internal static ResourceStructure FromData(TemplateResource resource)
        {
            if (resource != null)
            {
                // Language is always built, even when the resource has no culture; the
                // LanguageStructure constructor then keeps the raw value and leaves both names
                // null if CultureInfo rejects it.
                return new ResourceStructure
                {
                    ContentType = resource.ContentType,
                    FileName = resource.FileName,
                    Language = new LanguageStructure(resource.Language),
                    ResourceData = resource.Data,
                    Timestamp = resource.TimeStamp,
                    Uid = resource.Uid
                };
            }
            else
            {
                return null;
            }
            
        }
    }
}
