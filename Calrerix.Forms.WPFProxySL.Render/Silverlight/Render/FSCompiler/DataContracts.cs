/*
 * Data contracts of the legacy compiler service: the result of a compilation and its diagnostics.
 * The service contract itself is not part of the studio; Data.CompileResult and Data.CompileErrorInfo
 * convert to and from these.
 */
namespace Calrerix.Forms.Silverlight.Render.FSCompiler
{
    using System.Runtime.Serialization;

    [DataContract(Name = "CompileResult", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.FormServer")]
    public class CompileResult
    {
        [DataMember]
        public byte[] AssemblyRawData { get; set; }

        [DataMember]
        public ErrorInfo[] Errors { get; set; }
    }

    [DataContract(Name = "ErrorInfo", Namespace = "http://schemas.datacontract.org/2004/07/Calrerix.Forms.FormServer")]
    public class ErrorInfo
    {
        [DataMember]
        public int Column { get; set; }

        [DataMember]
        public string ErrorNumber { get; set; }

        [DataMember]
        public string ErrorText { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public bool IsWarning { get; set; }

        [DataMember]
        public int Line { get; set; }
    }
}
