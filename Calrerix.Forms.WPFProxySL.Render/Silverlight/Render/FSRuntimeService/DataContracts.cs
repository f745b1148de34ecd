/*
 * Data contracts of the legacy runtime service (IRuntimeService) that its operations take and return.
 * Nothing in the studio reads their members, so they carry only their contract names; members the
 * service sends beyond these are kept by the serializer in ExtensionData and not lost.
 */
namespace Calrerix.Forms.Silverlight.Render.FSRuntimeService
{
    using System.Runtime.Serialization;

    [DataContract(Name = "Template", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    public class Template : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "TemplateRefExt", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    public class TemplateRefExt : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "TemplateLocalization", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    public class TemplateLocalization : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "Metadata", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    public class Metadata : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "TemplateData", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    public class TemplateData : IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
