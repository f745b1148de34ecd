/*
 * JSON body for the compile call: source files and conditional compilation symbols.
 */
using Calrerix.Forms.Render.FormServer.Data;

namespace Calrerix.Forms.Render.FormServer.Services.REST.Models
{
    public sealed class CompileRequest
    {
        public SourceCodeInfo[] SourceCodes { get; set; }
        public string[] ConditionalCompileSymbols { get; set; }
    }
}
