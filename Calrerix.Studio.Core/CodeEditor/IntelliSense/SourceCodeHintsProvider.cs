/*
 * Builds member completion hints from C# source: the constructor parses each snippet into a
 * CSharpCodeModel, keys every declared type by its dotted full name and turns its members into
 * completion entries. All work happens there; lookups afterwards only read the dictionary and
 * return null on a miss. Lookups by symbol throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using Calrerix.Controls.Design;
using Calrerix.Studio.Core.Code;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public class SourceCodeHintsProvider : ICodeHintsProvider
    {
        /// <summary>
        /// Full type name, nested types joined by dots, mapped to that type's entries sorted by
        /// Text.
        /// </summary>
        Dictionary<string, IList<CodeCompletionData>> _hints;

        string _name;
        public string Name
        {
            get { return _name; }
        }
        
        /// <summary>
        /// Wraps the single snippet in a one-element array.
        /// </summary>
        public SourceCodeHintsProvider(string name, string codeSnippet, ECodeFramework framework) : this(name, new[] { codeSnippet }, framework)
        {
        }

        public SourceCodeHintsProvider(string name, string[] codeSnippets, ECodeFramework framework)
        {
            _name = name;
            _hints = new Dictionary<string, IList<CodeCompletionData>>();
            foreach (var codeSnippet in codeSnippets)
            {
                var codeModel = new CSharpCodeModel(codeSnippet, framework);
                foreach (var typeSnx in codeModel.GetTypes())
                {
                    string fullName = GetFullTypeName(typeSnx);

                    IList<CodeCompletionData> existing;
                    // Starts from a copy of any list already stored under this name, so a type
                    // seen again adds to its earlier members instead of replacing them.
                    IList<CodeCompletionData> data = _hints.TryGetValue(fullName, out existing) ? new List<CodeCompletionData>(existing) : new List<CodeCompletionData>();
                    foreach (var memberSnx in typeSnx.Members)
                    {
                        var snxData = new SyntaxCodeCompletionData(memberSnx, 0d);
                        // A member matching an existing entry on kind, text and type-parameter
                        // flag is folded into it via Merge rather than added twice.
                        var snxMember = data.FirstOrDefault(m => m.Kind == snxData.Kind && m.Text == snxData.Text && m.HasTypeParams == snxData.HasTypeParams);
                        if (snxMember != null) snxMember.Merge(snxData);
                        else data.Add(snxData);
                    }
                    // Re-sorts and replaces the stored list after every type, so the order holds
                    // after each merge.
                    _hints[fullName] = data.OrderBy(o => o.Text).ToList();
                }
            }
        }

        public IEnumerable<CodeCompletionData> GetMemberHints(Type forType)
        {
            IList<CodeCompletionData> list;
            // Runtime names mark nesting with '+': N.Outer+Inner becomes N.Outer.Inner, the form
            // GetFullTypeName stores.
            if (_hints.TryGetValue(forType.FullName.Replace('+', '.'), out list)) return list;
            return null;
        }

        public IEnumerable<CodeCompletionData> GetMemberHints(string forTypeName)
        {
            IList<CodeCompletionData> list;
            // Expects the dotted form, e.g. N.Outer.Inner.
            if (_hints.TryGetValue(forTypeName, out list)) return list;
            return null;
        }

        public IEnumerable<CodeCompletionData> GetMemberHints(ITypeSymbol forTypeSymbol)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<CodeCompletionData> GetCtorsHints(ITypeSymbol forTypeSymbol)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Recurses up the parents: a nested type prefixes its enclosing type's name, a type
        /// directly in a namespace prefixes the namespace name, anything else gives the bare
        /// identifier. Class B inside class A in namespace N yields N.A.B.
        /// </summary>
        private string GetFullTypeName(TypeDeclarationSyntax typeSntx)
        {
            var parent = typeSntx.Parent;

            var parType = parent as TypeDeclarationSyntax;
            if (parType != null)
                return GetFullTypeName(parType) + "." + typeSntx.Identifier.ToString();

            var parNS = parent as NamespaceDeclarationSyntax;
            if(parNS != null)
                return string.Format("{0}.{1}", parNS.Name, typeSntx.Identifier);

            return typeSntx.Identifier.ValueText;
        }
    }
}
