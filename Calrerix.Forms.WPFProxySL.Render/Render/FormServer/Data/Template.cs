/*
 * Holds a form template as a bindable object and converts it to and from two service shapes: the
 * FSDesignService WCF proxy Template and the REST TemplateStructure model. Each property setter
 * stores a new value and calls RaisePropertyChanged only when object.Equals reports a difference.
 * The four converters write the backing fields directly, so building a Template from a service
 * reply raises no change notifications. Child lists (data mappings, localizations, page infos,
 * resources) are converted item by item through the matching methods on their own classes, and a
 * null list stays null. The two shapes do not carry the same members, so page infos are lost on a
 * trip through REST.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Calrerix.Forms.Render.FormServer.Data
{
    [DataContract]
    public class Template : FSObject
    {
        /// <summary>
        /// Template body text; ToWcf sends it as Data, and ToRest sends it as XmlData.
        /// </summary>
        private string _data;
        private List<TemplateDataMapping> _dataMappings;
        private string _description;
        private Guid? _folderUid;
        private string _label;
        private List<TemplateLocalization> _localizations;
        private string _name;
        private List<PageInfo> _pagesInfo;
        private List<TemplateResource> _resources;
        /// <summary>
        /// Passed through unchanged in every converter; no range check is made here.
        /// </summary>
        private short _state;
        private Guid _uid;
        private int? _version;
        private string _viewName;

        /// <summary>
        /// DataMember exposes the property to DataContractSerializer; members without IsRequired
        /// may be absent from serialized data.
        /// </summary>
        [DataMember]
        public string Data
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

        /// <summary>
        /// Equals on a list compares references, so assigning a new list instance always notifies,
        /// while adding or removing items in the current list does not.
        /// </summary>
        [DataMember]
        public List<TemplateDataMapping> DataMappings
        {
            get => _dataMappings;
            set
            {
                if (!Equals(_dataMappings, value))
                {
                    _dataMappings = value;
                    RaisePropertyChanged(nameof(DataMappings));
                }
            }
        }

        [DataMember]
        public string Description
        {
            get => _description;
            set
            {
                if (!Equals(_description, value))
                {
                    _description = value;
                    RaisePropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// A null folder is sent to the WCF service as Guid.Empty by ToWcf.
        /// </summary>
        [DataMember]
        public Guid? FolderUid
        {
            get => _folderUid;
            set
            {
                if (!Equals(_folderUid, value))
                {
                    _folderUid = value;
                    RaisePropertyChanged(nameof(FolderUid));
                }
            }
        }

        /// <summary>
        /// IsRequired makes DataContractSerializer reject serialized data that lacks Label; Name is
        /// marked the same way.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Label
        {
            get => _label;
            set
            {
                if (!Equals(_label, value))
                {
                    _label = value;
                    RaisePropertyChanged(nameof(Label));
                }
            }
        }

        [DataMember]
        public List<TemplateLocalization> Localizations
        {
            get => _localizations;
            set
            {
                if (!Equals(_localizations, value))
                {
                    _localizations = value;
                    RaisePropertyChanged(nameof(Localizations));
                }
            }
        }

        [DataMember(IsRequired = true)]
        public string Name
        {
            get => _name;
            set
            {
                if (!Equals(_name, value))
                {
                    _name = value;
                    RaisePropertyChanged(nameof(Name));
                }
            }
        }

        [DataMember]
        public List<PageInfo> PagesInfo
        {
            get => _pagesInfo;
            set
            {
                if (!Equals(_pagesInfo, value))
                {
                    _pagesInfo = value;
                    RaisePropertyChanged(nameof(PagesInfo));
                }
            }
        }

        [DataMember]
        public List<TemplateResource> Resources
        {
            get => _resources;
            set
            {
                if (!Equals(_resources, value))
                {
                    _resources = value;
                    RaisePropertyChanged(nameof(Resources));
                }
            }
        }

        [DataMember]
        public short State
        {
            get => _state;
            set
            {
                if (!Equals(_state, value))
                {
                    _state = value;
                    RaisePropertyChanged(nameof(State));
                }
            }
        }

        [DataMember]
        public Guid Uid
        {
            get => _uid;
            set
            {
                if (!Equals(_uid, value))
                {
                    _uid = value;
                    RaisePropertyChanged(nameof(Uid));
                }
            }
        }

        [DataMember]
        public int? Version
        {
            get => _version;
            set
            {
                if (!Equals(_version, value))
                {
                    _version = value;
                    RaisePropertyChanged(nameof(Version));
                }
            }
        }

        [DataMember]
        public string ViewName
        {
            get => _viewName;
            set
            {
                if (!Equals(_viewName, value))
                {
                    _viewName = value;
                    RaisePropertyChanged(nameof(ViewName));
                }
            }
        }

        /// <summary>
        /// Builds the WCF proxy from the public properties, converting each child list with its own
        /// ToWcf and leaving null lists null. Resources are converted with template id 0 instead of
        /// this template's id. SignMethods is always None, because this class holds no signing
        /// setting. DataMappings and Localizations go to the singular-named proxy members
        /// DataMapping and Localization.
        /// </summary>
        internal Silverlight.Render.FSDesignService.Template ToWcf()
        {
            return new Silverlight.Render.FSDesignService.Template
            {
                Data = Data,
                DataMapping = DataMappings?.Select(m => m.ToWcf()).ToList(),
                Description = Description,
                FolderUid = FolderUid ?? Guid.Empty,
                Label = Label,
                Localization = Localizations?.Select(l => l.ToWcf()).ToList(),
                Name = Name,
                PagesInfo = PagesInfo?.Select(p => p.ToWcf()).ToList(),
                Resources = Resources?.Select(r => r.ToWcf(0)).ToList(),

                SignMethods = Silverlight.Render.FSDesignService.enSignMethods.None,
                State = State,
                Uid = Uid,
                Version = Version,
                ViewName = ViewName
            };
        }

        /// <summary>
        /// Returns null for null input. Otherwise it copies each proxy member into its backing
        /// field, and each child item goes through its own FromWcf. FolderUid is taken as is, so a
        /// Guid.Empty sent earlier by ToWcf comes back as Guid.Empty, not null.
        /// </summary>
        internal static Template FromWcf(Silverlight.Render.FSDesignService.Template wcfTemplate)
        {
            if (wcfTemplate == null) return null;

            return new Template
            {
                _data = wcfTemplate.Data,
                _dataMappings = wcfTemplate.DataMapping?.Select(m => TemplateDataMapping.FromWcf(m)).ToList(),
                _description = wcfTemplate.Description,
                _folderUid = wcfTemplate.FolderUid,
                _label = wcfTemplate.Label,
                _localizations = wcfTemplate.Localization?.Select(l => TemplateLocalization.FromWcf(l)).ToList(),
                _name = wcfTemplate.Name,
                _pagesInfo = wcfTemplate.PagesInfo?.Select(p => PageInfo.FromWcf(p)).ToList(),
                _resources = wcfTemplate.Resources?.Select(r => TemplateResource.FromWcf(r)).ToList(),
                _state = wcfTemplate.State,
                _uid = wcfTemplate.Uid,
                _version = wcfTemplate.Version,
                _viewName = wcfTemplate.ViewName
            };
        }

        /// <summary>
        /// Returns null for null input. The REST XmlData becomes the template body. PagesInfo is
        /// always set to null because nothing is read for it from the REST structure. A null REST
        /// Uid becomes Guid.Empty, for example a new template without an id gets Uid
        /// 00000000-0000-0000-0000-000000000000.
        /// </summary>
        internal static Template FromRest(Calrerix.Forms.Render.FormServer.Services.REST.Models.TemplateStructure rTemplate)
        {
            if (rTemplate == null) return null;

            return new Template
            {
                _data = rTemplate.XmlData,
                _dataMappings = rTemplate.DataMappings?.Select(m => TemplateDataMapping.FromRest(m)).ToList(),
                _description = rTemplate.Description,
                _folderUid = rTemplate.FolderUid,
                _label = rTemplate.Label,
                _localizations = rTemplate.Localizations?.Select(l => TemplateLocalization.FromRest(l)).ToList(),
                _name = rTemplate.Name,
                _pagesInfo = null,
                _resources = rTemplate.Resources?.Select(r => TemplateResource.FromRest(r)).ToList(),
                _state = rTemplate.State,
                _uid = rTemplate.Uid ?? Guid.Empty,
                _version = rTemplate.Version,
                _viewName = rTemplate.ViewName
            };
        }

        /// <summary>
        /// Builds the REST model from the backing fields, turning child lists into arrays through
        /// each item's ToRest. Page infos are not written. Uid is always sent, so a template built
        /// from a REST reply with no Uid is sent back with Guid.Empty.
        /// </summary>
        internal Calrerix.Forms.Render.FormServer.Services.REST.Models.TemplateStructure ToRest()
        {
            var r = new Calrerix.Forms.Render.FormServer.Services.REST.Models.TemplateStructure();

            r.DataMappings = _dataMappings?.Select(m => m.ToRest()).ToArray();
            r.Description = _description;
            r.FolderUid = _folderUid;
            r.Label = _label;
            r.Localizations = _localizations?.Select(l => l.ToRest()).ToArray();
            // Metadata is cleared explicitly because this class holds no metadata to send.
            r.Metadata = null;
            r.Name = _name;
            r.Resources = _resources?.Select(res => res.ToRest()).ToArray();
            r.State = _state;
            r.Uid = _uid;
            r.Version = _version;
            r.ViewName = _viewName;
            r.XmlData = _data;

            return r;
        }
    }
}
