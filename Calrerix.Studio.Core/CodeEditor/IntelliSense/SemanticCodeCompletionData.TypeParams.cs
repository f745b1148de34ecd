/*
 * Symbol helpers of SemanticCodeCompletionData.
 */
using Microsoft.CodeAnalysis;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public sealed partial class SemanticCodeCompletionData
    {
        /// <summary>
        /// Tells whether a member is generic: a method or a type with type parameters.
        /// </summary>
        private static bool CheckHasTypeParams(ISymbol symbol)
        {
            var method = symbol as IMethodSymbol;
            if (method != null)
                return method.TypeParameters.Length > 0;

            var type = symbol as INamedTypeSymbol;
            return type != null && type.TypeParameters.Length > 0;
        }
    }
}
