/*
 * Compiler endpoint client: CompileAsync wraps the sources and conditional symbols in a
 * CompileRequest, posts it as JSON to Compile and deserializes the CompileResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;


using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Forms.Render.FormServer.Services.REST.Models;

namespace Calrerix.Forms.Render.FormServer.Services
{
    internal class CompilerServiceRest : RESTClientBase, IFSCompilerService
    {
        /// <summary>
        /// The trailing slash on the base address keeps relative method names such as Compile
        /// appended after api/ instead of replacing its last segment.
        /// </summary>
        public CompilerServiceRest(string baseUrl, string resourceGroupID = null) : base(baseUrl?.TrimEnd('/') + "/compiler/api/", resourceGroupID)
        {

        }

        public Task<CompileResult> CompileAsync(SourceCodeInfo[] sourceCodes, string[] conditionalCompileSymbols, string targetFramework = null, CancellationToken cancellationToken = default)
        {
            var req = new CompileRequest()
            {
                SourceCodes = sourceCodes,
                ConditionalCompileSymbols = conditionalCompileSymbols
            };

            var content = this.ToJsonContent(req);
            return this.PostJsonAsync<CompileResult>("Compile", content :content, ct:cancellationToken);
        }
    }
}
