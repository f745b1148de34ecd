/*
 * Asynchronous, cancellable compilation of source files against given conditional symbols and a
 * target framework.
 */
using Calrerix.Forms.Render.FormServer.Data;
using System.Threading;
using System.Threading.Tasks;

namespace Calrerix.Forms.Render.FormServer
{
    public interface IFSCompilerService
    {
        Task<CompileResult> CompileAsync(SourceCodeInfo[] sourceCodes, string[] conditionalCompileSymbols, string targetFramework, CancellationToken cancelToken);
    }
}
