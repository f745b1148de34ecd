/*
 * Represents one data mapping of a template as a bindable object: an id, a target system and the
 * XML mapping text. It converts to and from the WCF TemplateMapping proxy and the REST
 * DataMappingStructure. Template calls these converters for each item of its DataMappings list.
 * Only the WCF conversions carry the id: FromRest sets it to 0 and ToRest does not write it.
 */
using Calrerix.Forms.Render.FormServer.Services.REST.Models;
using System.Runtime.Serialization;

namespace Calrerix.Forms.Render.FormServer.Data
{
    [DataContract]
    public class TemplateDataMapping : FSObject
    {
        private int _id;
        private MappingTargetSystem _targetSystem;
        private string _xmlMappingData;

        [DataMember(IsRequired = true)]
        public int Id
        {
            get => _id;
            set
            {
                if (!Equals(_id, value))
                {
                    _id = value;
                    RaisePropertyChanged(nameof(Id));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public MappingTargetSystem TargetSystem
        {
            get => _targetSystem;
            set
            {
                if (!Equals(_targetSystem, value))
                {
                    _targetSystem = value;
                    RaisePropertyChanged(nameof(TargetSystem));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public string XmlMappingData
        {
            get => _xmlMappingData;
            set
            {
                if (!Equals(_xmlMappingData, value))
                {
                    _xmlMappingData = value;
                    RaisePropertyChanged(nameof(XmlMappingData));
                }
            }
        }

        /// <summary>
        /// A null TargetSystem, or one whose ToWcf yields null, is replaced by a new WCF
        /// MappingTargetSystem named "Default". As a result, the proxy built here never has a null
        /// TargetSystem.
        /// </summary>
        internal Silverlight.Render.FSDesignService.TemplateMapping ToWcf()
        {
            return new Silverlight.Render.FSDesignService.TemplateMapping
            {
                Id = Id,
                TargetSystem = TargetSystem?.ToWcf() ?? new Silverlight.Render.FSDesignService.MappingTargetSystem { Name = "Default" },
                XmlMappingData = XmlMappingData
            };
        }

        /// <summary>
        /// Returns null for null input. It sets the fields directly, so no change notification
        /// fires, and the target system is converted through MappingTargetSystem.FromWcf.
        /// </summary>
        internal static TemplateDataMapping FromWcf(Silverlight.Render.FSDesignService.TemplateMapping wcfMapping)
        {
            if (wcfMapping == null) return null;

            return new TemplateDataMapping
            {
                _id = wcfMapping.Id,
                _targetSystem = MappingTargetSystem.FromWcf(wcfMapping.TargetSystem),
                _xmlMappingData = wcfMapping.XmlMappingData
            };
        }

        /// <summary>
        /// Id is set to 0 instead of being read from the REST structure, so mappings loaded over
        /// REST all share id 0.
        /// </summary>
        internal static TemplateDataMapping FromRest(DataMappingStructure mapping)
        {
            if (mapping == null) return null;

            return new TemplateDataMapping
            {
                _id = 0,
                _targetSystem = MappingTargetSystem.FromRest(mapping.TargetSystem),
                _xmlMappingData = mapping.XmlMappingData
            };
        }

        /// <summary>
        /// A null target system stays null here, unlike ToWcf, which substitutes "Default"; Id is
        /// not sent.
        /// </summary>
        internal DataMappingStructure ToRest()
        {
            var dmStruct = new DataMappingStructure();

            dmStruct.TargetSystem = _targetSystem?.ToRest();
            dmStruct.XmlMappingData = _xmlMappingData;

            return dmStruct;
        }
    }
}
