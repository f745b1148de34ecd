/*
 * Builds completion entries from a Roslyn type symbol. It takes the public, non-override members
 * of the type and all its base types, sorts them by name then kind, and splits them into
 * constructors and other members. Entries sharing a MethodSignature are collapsed into one that
 * carries an overload count. Results are cached per type text, except for types from the
 * FormDesigner-CurrentCode.exe module, which are rebuilt on every request. Only the ITypeSymbol
 * lookups are supported; the string and Type overloads throw NotSupportedException.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    internal class SemanticCodeHintsProvider : ICodeHintsProvider
    {
        /// <summary>
        /// Caches keyed by the type symbol's ToString text, one for members and one for
        /// constructors. CollectHints fills both together.
        /// </summary>
        private Dictionary<string, CodeCompletionData[]> _hints;
        private Dictionary<string, CodeCompletionData[]> _hintsCtors;

        public string Name { get; }

        public SemanticCodeHintsProvider(string name = "SemanticCodeHintsProvider")
        {
            Name = name;
            _hints = new Dictionary<string, CodeCompletionData[]>();
            _hintsCtors = new Dictionary<string, CodeCompletionData[]>();
        }

        public IEnumerable<CodeCompletionData> GetMemberHints(ITypeSymbol forTypeSymbol)
        {
            var fullTypeName = forTypeSymbol.ToString();

            // On a cache miss the hints are built and usually cached. An error type yields null
            // here.
            if (!_hints.TryGetValue(fullTypeName, out var hints))
                hints = CollectHints(forTypeSymbol, fullTypeName, false);

            return hints;
        }

        public IEnumerable<CodeCompletionData> GetCtorsHints(ITypeSymbol forTypeSymbol)
        {
            var fullTypeName = forTypeSymbol.ToString();

            if (!_hintsCtors.TryGetValue(fullTypeName, out var hints))
                hints = CollectHints(forTypeSymbol, fullTypeName, true);

            return hints;
        }

        public IEnumerable<CodeCompletionData> GetMemberHints(string forTypeName)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<CodeCompletionData> GetMemberHints(Type forType)
        {
            throw new NotSupportedException();
        }

        private CodeCompletionData[] CollectHints(ITypeSymbol typeSymbol, string typeName, bool returnCtors)
        {
            // Unresolved types give null and are not cached.
            if (typeSymbol.Kind == SymbolKind.ErrorType)
                return null;

            IEnumerable<ISymbol> members = null;
            string assemblyFilename = typeSymbol?.ContainingModule?.MetadataName;

            // Walks from the type up through every base type. Only the first pass admits
            // constructors, so base-class constructors never appear. The queries are concatenated
            // lazily and run in the sort below.
            do
            {
                if (members == null)
                    members = typeSymbol.GetMembers().Where(m => IsMemberAllowed(m, true));
                else
                    members = members.Concat(typeSymbol.GetMembers().Where(m => IsMemberAllowed(m, false)));

                typeSymbol = typeSymbol.BaseType;
            }
            while (typeSymbol != null);

            List<SemanticCodeCompletionData> hints = new List<SemanticCodeCompletionData>();
            List<SemanticCodeCompletionData> hintsCtors = new List<SemanticCodeCompletionData>();

            // Sorting by name then kind also decides which overload becomes the visible entry
            // below.
            foreach (var mb in members.OrderBy(m => m.Name).ThenBy(m => m.Kind))
            {
                if (mb.Kind == SymbolKind.Method)
                {
                    switch ((mb as IMethodSymbol).MethodKind)
                    {
                        case MethodKind.PropertyGet:
                        case MethodKind.PropertySet:
                        case MethodKind.EventAdd:
                        case MethodKind.EventRemove:
                            continue;
                        case MethodKind.Constructor:
                            hintsCtors.Add(new SemanticCodeCompletionData(mb, 0));
                            break;
                        default:
                            hints.Add(new SemanticCodeCompletionData(mb, 0));
                            break;
                    }
                }
                else
                    hints.Add(new SemanticCodeCompletionData(mb, 0));
            }

            var removeHintsList = new List<SemanticCodeCompletionData>();

            // Methods and constructors with an equal MethodSignature are collapsed: the first
            // keeps the count of the rest, and the rest are removed. Three overloads leave one
            // entry with a count of 2.
            foreach (var mgroup in hints.Concat(hintsCtors).Where(h => h.IsMethod).GroupBy(h => h.MethodSignature))
            {
                int mcount = mgroup.Count();

                if (mcount > 1)
                {
                    bool skipFirst = true;
                    foreach (var m in mgroup)
                        if (skipFirst)
                        {
                            m.SetOverloadsCount(mcount - 1);
                            skipFirst = false;
                        }
                        else
                            removeHintsList.Add(m);
                }
            }

            // Each duplicate's Kind picks the list it is removed from.
            foreach (var m in removeHintsList)
            {
                if (m.Kind == CodeCompletionDataKind.Constructor)
                    hintsCtors.Remove(m);
                else if (m.Kind == CodeCompletionDataKind.Method)
                    hints.Remove(m);
            }

            var hintsArr = hints.ToArray();
            var hintsCtorsArr = hintsCtors.ToArray();

            // The check ignores case. Types from any other module, or with no module name, are
            // cached, while types from this module are rebuilt on every call.
            if (string.Compare(assemblyFilename, "FormDesigner-CurrentCode.exe", true) != 0)
            {
                _hints[typeName] = hintsArr;
                _hintsCtors[typeName] = hintsCtorsArr;
            }

            if (returnCtors)
                return hintsCtorsArr;

            return hintsArr;
        }

        /// <summary>
        /// Reads a positional constructor argument of the attribute.
        /// </summary>
        private static object GetAttrParamValue(AttributeData attr, int paramIndex)
        {
            return attr.ConstructorArguments[paramIndex].Value;
        }

        /// <summary>
        /// Rejects symbols that are not public or are hidden by attributes, plus overrides,
        /// destructors, user-defined operators and property or event accessors. Constructors pass
        /// only when includingConstructors is true.
        /// </summary>
        private static bool IsMemberAllowed(ISymbol symbol, bool includingConstructors)
        {
            if (!IsSymbolAlowed(symbol))
                return false;

            if (symbol.IsOverride)
                return false;

            if (symbol is IMethodSymbol method_symbol)
            {
                var method_kind = method_symbol.MethodKind;

                if (method_kind == MethodKind.Destructor || method_kind == MethodKind.UserDefinedOperator)
                    return false;

                if (!includingConstructors && method_kind == MethodKind.Constructor)
                    return false;

                if (method_kind == MethodKind.PropertyGet ||
                    method_kind == MethodKind.PropertySet ||
                    method_kind == MethodKind.EventAdd ||
                    method_kind == MethodKind.EventRemove)
                    return false;
            }

            return true;
        }

        private static bool IsSymbolAlowed(ISymbol symbol)
        {
            if (!symbol.DeclaredAccessibility.HasFlag(Accessibility.Public))
                return false;

            foreach (var attr in symbol.GetAttributes())
                switch (attr.AttributeClass.Name)
                {
                    // 1 : EditorBrowsableState.Never
                    case "EditorBrowsableAttribute": if ((int)GetAttrParamValue(attr, 0) == 1) return false; break;
                    // BrowsableAttribute(false) hides the member as well.
                    case "BrowsableAttribute": if ((bool?)GetAttrParamValue(attr, 0) == false) return false; break;
                }

            return true;
        }
    }
}
