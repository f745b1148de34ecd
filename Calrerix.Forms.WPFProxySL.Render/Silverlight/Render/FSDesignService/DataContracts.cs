/*
 * Data contracts of the legacy design service (IDesignService) that the Data.* classes convert to and
 * from, and the results of the event-based template loads of DesignServiceClient.
 */
namespace Calrerix.Forms.Silverlight.Render.FSDesignService
{
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Name and Namespace must match the contract the service writes on the wire.
    /// DataContractSerializer matches members by them, so a changed namespace leaves the members at
    /// their defaults instead of raising an error.
    /// </summary>
    [DataContract(Name = "MappingTargetSystem", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    public class MappingTargetSystem
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Guid Uid { get; set; }
    }

    /// <summary>
    /// Shares the Objects namespace with MappingTargetSystem, while UploadReferenceResult below
    /// uses the FormServer namespace, so the namespace can't be copied from one contract to
    /// another.
    /// </summary>
    [DataContract(Name = "TemplateResource", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.Objects")]
    public class TemplateResource
    {
        [DataMember]
        public string ContentType { get; set; }

        /// <summary>
        /// Resource content, base64 encoded.
        /// </summary>
        [DataMember]
        public string Data { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public string LanguageCode { get; set; }

        [DataMember]
        public int TemplateId { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public Guid Uid { get; set; }
    }

    [DataContract(Name = "UploadReferenceResult", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.FormServer")]
    public class UploadReferenceResult
    {
        [DataMember]
        public string AllowedChars { get; set; }

        [DataMember]
        public string ErrorMsg { get; set; }

        [DataMember]
        public UploadReferenceState State { get; set; }
    }

    /// <summary>
    /// Carries the outcome of LoadFormTemplateAsync to the LoadFormTemplateCompleted event; Error
    /// and Cancelled are taken from the finished channel task.
    /// </summary>
    public class LoadFormTemplateCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly Template _result;

        public LoadFormTemplateCompletedEventArgs(Template result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            _result = result;
        }

        public Template Result
        {
            get
            {
                // Throws before the template is returned: a TargetInvocationException wrapping
                // Error when the load failed, or an InvalidOperationException when it was
                // cancelled. Handlers should therefore check Error and Cancelled before reading
                // Result.
                RaiseExceptionIfNecessary();
                return _result;
            }
        }
    }

    /// <summary>
    /// Same shape as LoadFormTemplateCompletedEventArgs, for LoadFormTemplateLastVersionAsync and
    /// its event, and its Result getter throws in the same cases.
    /// </summary>
    public class LoadFormTemplateLastVersionCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly Template _result;

        public LoadFormTemplateLastVersionCompletedEventArgs(Template result, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            _result = result;
        }

        public Template Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return _result;
            }
        }
    }
}
