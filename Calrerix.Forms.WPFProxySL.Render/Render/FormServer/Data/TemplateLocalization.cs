/*
 * Represents one language variant of a template's XML text as a bindable object that converts to
 * and from the WCF TemplateLocalization proxy and the REST LocalizationStructure. The WCF proxy
 * names the text Data and includes the owning template's id. The REST conversions wrap the
 * language code in a LanguageStructure and read or write no template id, so FromRest leaves
 * TemplateId at 0.
 */
using System;
using System.Runtime.Serialization;

namespace Calrerix.Forms.Render.FormServer.Data
{
    [DataContract]
    public class TemplateLocalization : FSObject
    {
        private string _xmlData;
        private string _language;
        private int _templateId;

        [DataMember(IsRequired = true)]
        public string XmlData
        {
            get => _xmlData;
            set
            {
                if (!Equals(_xmlData, value))
                {
                    _xmlData = value;
                    RaisePropertyChanged(nameof(XmlData));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public string Language
        {
            get => _language;
            set
            {
                if (!Equals(_language, value))
                {
                    _language = value;
                    RaisePropertyChanged(nameof(Language));
                }
            }
        }

        /// <summary>
        /// int.Equals compares values, so assigning the same id again raises no notification.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int TemplateId
        {
            get => _templateId;
            set
            {
                if (!_templateId.Equals(value))
                {
                    _templateId = value;
                    RaisePropertyChanged(nameof(TemplateId));
                }
            }
        }

        /// <summary>
        /// Public, unlike the other converters, and called by Template.ToWcf for each localization;
        /// XmlData goes to the proxy's Data member.
        /// </summary>
        public Silverlight.Render.FSDesignService.TemplateLocalization ToWcf()
        {
            return new Silverlight.Render.FSDesignService.TemplateLocalization
            {
                Data = XmlData,
                Language = Language,
                TemplateId = TemplateId
            };
        }

        /// <summary>
        /// Returns null for null input and sets the fields directly, so creating the object raises
        /// no notifications.
        /// </summary>
        internal static TemplateLocalization FromWcf(Silverlight.Render.FSDesignService.TemplateLocalization wcfLoc)
        {
            if (wcfLoc == null) return null;

            return new TemplateLocalization
            {
                _xmlData = wcfLoc.Data,
                _language = wcfLoc.Language,
                _templateId = wcfLoc.TemplateId
            };
        }

        /// <summary>
        /// Reads only the language culture and the XML text; TemplateId keeps its default of 0.
        /// </summary>
        internal static TemplateLocalization FromRest(Calrerix.Forms.Render.FormServer.Services.REST.Models.LocalizationStructure restLoc)
        {
            if (restLoc == null) return null;

            return new TemplateLocalization
            {
                _language = restLoc?.Language.Culture,
                _xmlData = restLoc.XmlData
            };
        }

        /// <summary>
        /// Wraps _language in a new LanguageStructure through its constructor, even when _language
        /// is null; TemplateId is not written.
        /// </summary>
        internal Calrerix.Forms.Render.FormServer.Services.REST.Models.LocalizationStructure ToRest()
        {
            var locStruct = new Calrerix.Forms.Render.FormServer.Services.REST.Models.LocalizationStructure();
            locStruct.Language = new Calrerix.Forms.Render.FormServer.Services.REST.Models.LanguageStructure(_language);
            locStruct.XmlData = _xmlData;

            return locStruct;
        }
    }
}
