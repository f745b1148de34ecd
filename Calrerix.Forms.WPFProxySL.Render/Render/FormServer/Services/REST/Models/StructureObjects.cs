/*
 * Plain classes serialized to and from JSON for the REST services. The FromData helpers convert
 * data-layer objects such as localizations and mapping target systems into these shapes and map
 * null input to null, while TemplateStructure nests the other types as arrays to describe a whole
 * template. LanguageStructure resolves a culture name through CultureInfo to fill its display
 * names.
 */
using System;
using System.Linq;
using Calrerix.Forms.Render.FormServer.Data;

namespace Calrerix.Forms.Render.FormServer.Services.REST.Models
{
    /* Internal classes used for serializing data to and from Json
   */
    

    internal class MetadataStructure
    {
        public string MetaKey { get; set; }
        public string MetaValue { get; set; }
    }

    /// <summary>
    /// Culture name plus its English and native display names; the three-argument constructor sets
    /// them verbatim while the one-argument one derives them.
    /// </summary>
    internal class LanguageStructure
    {
        // Friendly culture name.
        public string Name { get; set; }

        // Native friendly name.
        public string NativeName { get; set; }

        // CultureName
        public string Culture { get; set; }

        internal LanguageStructure()
        {

        }

        /// <summary>
        /// Example: "de-de" gives Name "German (Germany)", NativeName "Deutsch (Deutschland)" and
        /// Culture "de-DE", because Culture takes CultureInfo's canonical name rather than the
        /// input.
        /// </summary>
        internal LanguageStructure(string culture)
        {
            try
            {
                var ci = new System.Globalization.CultureInfo(culture);
                Name = ci.EnglishName;
                NativeName = ci.NativeName;
                Culture = ci.Name;
            }
            catch
            {
                // A name CultureInfo rejects, including null, is kept as given with no display
                // names, so no exception leaves the constructor.
                Name = null;
                NativeName = null;
                Culture = culture;
            }
        }

        internal LanguageStructure(string name, string nativeName, string culture)
        {
            Name = name;
            NativeName = nativeName;
            Culture = culture;
        }
        
        /// <summary>
        /// Unlike the constructor, null or empty input gives no object at all.
        /// </summary>
        internal static LanguageStructure FromData(string culture)
        {
            if (!string.IsNullOrEmpty(culture))
            {
                return new LanguageStructure(culture);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Example: Culture "de-DE" and Name "German (Germany)" give "[de-DE] German (Germany)".
        /// </summary>
        public override string ToString()
        {
            return "[" + Culture + "] " + Name;
        }
    }

    internal class LocalizationStructure
    {
        public string XmlData { get; set; }

        public LanguageStructure Language { get; set; }


        internal static LocalizationStructure FromData(TemplateLocalization localization)
        {
            if (localization != null)
            {
                return new LocalizationStructure
                {
                    Language = LanguageStructure.FromData(localization.Language),
                    XmlData = localization.XmlData
                };
            }
            else
            {
                return null;
            }
        }
    }

    internal class MappingTargetSystem
    {
        public string Uid { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The parameter type is qualified with Data. because this class shares the name
        /// MappingTargetSystem; the UID is sent in its string form.
        /// </summary>
        internal static MappingTargetSystem FromData(Data.MappingTargetSystem targetSystem)
        {
            if (targetSystem != null)
            {
                return new MappingTargetSystem
                {
                    Name = targetSystem.Name,
                    Uid = targetSystem.Uid.ToString()
                };
            }
            else
            {
                return null;
            }
        }
    }

    internal class DataMappingStructure
    {
        public string XmlMappingData { get; set; }
        public MappingTargetSystem TargetSystem { get; set; }
    }

    internal class TemplateStructure
    {
        public Guid? Uid { get; set; }
        public string Name { get; set; }
        public string XmlData { get; set; }
        public Guid? FolderUid { get; set; }
        public int? Version { get; set; }
        public string Label { get; set; }
        public short State { get; set; }
        public string Description { get; set; }
        public string ViewName { get; set; }

        public DataMappingStructure[] DataMappings { get; set; }

        public LocalizationStructure[] Localizations { get; set; }

        public MetadataStructure[] Metadata { get; set; }

        public ResourceStructure[] Resources { get; set; }
    }
}
