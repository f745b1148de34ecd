/*
 * Holds one file resource attached to a template as a bindable object: its bytes, file name,
 * content type, language, timestamp and id. It converts to and from the WCF TemplateResource proxy
 * and the REST ResourceStructure. The WCF proxy carries the bytes as a Base64 string, so ToWcf
 * encodes them and FromWcf decodes them. The REST structure takes the byte array itself. The
 * owning template's id is not stored here: ToWcf takes it as a parameter, and Template.ToWcf
 * passes 0.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace Calrerix.Forms.Render.FormServer.Data
{
    [DataContract]
    public class TemplateResource : FSObject
    {
        private string _contentType;
        /// <summary>
        /// Equals on arrays compares references, so assigning a new array with identical bytes
        /// still notifies, and editing bytes in place does not.
        /// </summary>
        private byte[] _data;
        private string _fileName;
        private string _language;
        private DateTime? _timeStamp;
        private Guid _uid;

        [DataMember(IsRequired = true)]
        public string ContentType
        {
            get => _contentType;
            set
            {
                if (!Equals(_contentType, value))
                {
                    _contentType = value;
                    RaisePropertyChanged(nameof(ContentType));
                }
            }
        }

        /// <summary>
        /// Data is the only member of this class not marked IsRequired, so serialized data may omit
        /// it.
        /// </summary>
        [DataMember]
        public byte[] Data
        {
            get => _data;
            set
            {
                if (!Equals(_data, value))
                {
                    _data = value;
                    RaisePropertyChanged(nameof(Data));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public string FileName
        {
            get => _fileName;
            set
            {
                if (!Equals(_fileName, value))
                {
                    _fileName = value;
                    RaisePropertyChanged(nameof(FileName));
                }
            }
        }

        /// <summary>
        /// The comparison ignores letter case. Assigning "EN-us" over "en-US" counts as no change,
        /// so the stored casing stays "en-US" and no notification fires.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Language
        {
            get => _language;
            set
            {
                if (!string.Equals(_language, value, StringComparison.OrdinalIgnoreCase))
                {
                    _language = value;
                    RaisePropertyChanged(nameof(Language));
                }
            }
        }

        /// <summary>
        /// Nullable equality treats two nulls as equal and null against any date as different.
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime? TimeStamp
        {
            get => _timeStamp;
            set
            {
                if (!_timeStamp.Equals(value))
                {
                    _timeStamp = value;
                    RaisePropertyChanged(nameof(TimeStamp));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public Guid Uid
        {
            get => _uid;
            set
            {
                if (!_uid.Equals(value))
                {
                    _uid = value;
                    RaisePropertyChanged(nameof(Uid));
                }
            }
        }

        /// <summary>
        /// Encodes the bytes as Base64: for example {1, 2, 3} becomes "AQID". Null bytes stay null
        /// rather than becoming an empty string, and a null TimeStamp is sent as DateTime.MinValue.
        /// Language is sent as LanguageCode.
        /// </summary>
        public Silverlight.Render.FSDesignService.TemplateResource ToWcf(int templateId)
        {
            return new Silverlight.Render.FSDesignService.TemplateResource
            {
                ContentType = ContentType,
                Data = Data == null ? null : Convert.ToBase64String(Data),
                FileName = FileName,
                LanguageCode = Language,
                TemplateId = templateId,
                TimeStamp = TimeStamp ?? DateTime.MinValue,
                Uid = Uid
            };
        }

        /// <summary>
        /// Returns null for null input. Convert.FromBase64String throws FormatException for a
        /// string that is not valid Base64, and nothing here catches it. A DateTime.MinValue
        /// timestamp comes back as that value, not as null.
        /// </summary>
        internal static TemplateResource FromWcf(Silverlight.Render.FSDesignService.TemplateResource wcfRes)
        {
            if (wcfRes == null) return null;

            return new TemplateResource
            {
                _contentType = wcfRes.ContentType,
                _data = wcfRes.Data == null ? null : Convert.FromBase64String(wcfRes.Data),
                _fileName = wcfRes.FileName,
                _language = wcfRes.LanguageCode,
                _timeStamp = wcfRes.TimeStamp,
                _uid = wcfRes.Uid
            };
        }

        /// <summary>
        /// The byte array is handed over as the same instance, not copied, so later changes to it
        /// show in both objects. The language is wrapped in a new LanguageStructure.
        /// </summary>
        internal Calrerix.Forms.Render.FormServer.Services.REST.Models.ResourceStructure ToRest()
        {
            return new Services.REST.Models.ResourceStructure
            {
                ContentType = _contentType,
                FileName = _fileName,
                Language = new Services.REST.Models.LanguageStructure(_language),
                ResourceData = _data,
                Timestamp = _timeStamp,
                Uid = _uid
            };
        }

        /// <summary>
        /// Returns null for null input. It reads the language from res.Language.Culture and shares
        /// the REST byte array instance.
        /// </summary>
        internal static TemplateResource FromRest(Calrerix.Forms.Render.FormServer.Services.REST.Models.ResourceStructure res)
        {
            if (res == null) return null;

            return new TemplateResource
            {
                _contentType = res.ContentType,
                _data = res.ResourceData,
                _fileName = res.FileName,
                _language = res.Language.Culture,
                _timeStamp = res.Timestamp,
                _uid = res.Uid
            };
        }
    }
}
