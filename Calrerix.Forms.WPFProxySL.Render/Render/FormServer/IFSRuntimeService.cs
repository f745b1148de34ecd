/*
 * Runtime-side asynchronous contract with two calls, culture names and the forms explorer tree
 * XML, neither taking a cancellation token.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrerix.Forms.Render.FormServer
{
    public interface IFSRuntimeService
    {
        /// <summary>
        /// Cultures come back as plain strings, whereas IFSDesignService.GetCulturesAsync returns
        /// CultureInfo objects.
        /// </summary>
        Task<List<string>> GetCulturesAsync();

        /// <summary>
        /// Возвращает XML дерева форм FormsExplorer
        /// </summary>
        Task<string> GetFormsExplorerTreeExAsync(bool lastVersionsOnly, bool includeTemplates,
                bool includeDeleted, bool baseViewsOnly, string userName, string password);
    }
}
