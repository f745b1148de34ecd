/*
 * Turns a Roslyn symbol under the caret into a list of member completions. It first finds the type
 * the symbol stands for, then asks a shared semantic hints provider for that type's members, then
 * filters them by accessibility and by static versus instance use. The provider is created once in
 * the static constructor and reused by every call. GetHintsCtors builds on GetHints and keeps only
 * the constructors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public static class CodeCompletionManager
    {
        /// <summary>
        /// Single provider shared by all calls, set once by the static constructor.
        /// </summary>
        private static ICodeHintsProvider _semanticProvider;    

        static CodeCompletionManager()
        {
            _semanticProvider = new SemanticCodeHintsProvider("SemanticCodeHintsProvider");
        }

        public static IEnumerable<CodeCompletionData> GetHints(ISymbol symbol, bool onlyPublicMembers)
        {
            // A type name itself, as in Console., offers static members; any other symbol offers
            // the instance members of its type.
            bool staticMembers = false;
            ITypeSymbol t = null;
            switch (symbol.Kind)
            {
                case SymbolKind.NamedType:
                    staticMembers = true;
                    t = symbol as ITypeSymbol;
                    break;
                case SymbolKind.Local:
                    t = ((ILocalSymbol)symbol).Type;
                    break;
                case SymbolKind.Field:
                    t = ((IFieldSymbol)symbol).Type;
                    break;
                case SymbolKind.Namespace:
                    return null;
                case SymbolKind.Property:
                    t = ((IPropertySymbol)symbol).Type;
                    break;
                case SymbolKind.Parameter:
                    t = ((IParameterSymbol)symbol).Type;
                    break;
                case SymbolKind.TypeParameter:
                    t = ((ITypeParameterSymbol)symbol).DeclaringType;
                    break;
                default:
                    // Other symbol kinds fall back to reflection: if the runtime symbol object has
                    // a Type property, its value is used; otherwise no hints are offered.
                    var typeInfo = symbol.GetType().GetProperty("Type");
                    if (typeInfo != null)
                    {
                        t = typeInfo.GetValue(symbol, null) as ITypeSymbol;
                    }
                    else
                    {
                        return null;
                    }
                    break;
            }

            var result = _semanticProvider.GetMemberHints(t);
            if (result != null && onlyPublicMembers)
            {
                result = result.Where(m => m.IsPublic);
            }

            if (result != null)
            {
                // This filter runs even when onlyPublicMembers is false, so statics never show for
                // an instance and instance members never show for a type name.
                result = result.Where(m => m.IsStatic == staticMembers);
            }

            return result;
        }

        public static IEnumerable<CodeCompletionData> GetHintsCtors(ISymbol symbol, bool onlyPublicMembers)
        {
            // A null from GetHints, as for a namespace or an unknown symbol, becomes an empty
            // sequence so the Where below has something to enumerate.
            var hints = GetHints(symbol, onlyPublicMembers) ?? Enumerable.Empty<CodeCompletionData>();
            return hints.Where(m => m.Kind == CodeCompletionDataKind.Constructor);
        }
    }
}
