/*
 * Builds completion entries from Roslyn symbols. The constructor classifies the symbol into a
 * completion kind and takes the member name and a colored tooltip from the symbol's minimally
 * qualified display parts. It also keeps the raw documentation XML and, for methods, records a
 * short signature with its type arguments. The tooltip is a WPF TextBlock whose runs are colored
 * by display-part kind, followed by property accessors with their accessibility or by a const
 * field's value. SetOverloadsCount later adds, updates or removes a single named run at the end of
 * that tooltip, so it can be called repeatedly.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using Microsoft.CodeAnalysis;


namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public sealed partial class SemanticCodeCompletionData : CodeCompletionData
    {
        #region Fields
        /// <summary>
        /// Name given to the overload-count run, so later calls can find and reuse it instead of
        /// adding a second one.
        /// </summary>
        private const string OVERLOADS_RUN_NAME = "runOLs";
        #endregion

        #region Properties

        public string CommentsXml { get; }

        /// <summary>
        /// Constructors count as methods here, since both can have overloads.
        /// </summary>
        internal bool IsMethod => Kind == CodeCompletionDataKind.Constructor || Kind == CodeCompletionDataKind.Method;

        internal string MethodSignature { get; }

        #endregion

        #region Constructor (s)
        /// <summary>
        /// GetKind is static because it must run inside the base call. The base gets null text and
        /// content, which are filled in below once Kind is known, since GetMemberName depends on
        /// it. Content shows "Name&lt;&gt;" for generic entries, while Text, which Complete
        /// inserts, stays plain.
        /// </summary>
        public SemanticCodeCompletionData(ISymbol memberSymbol, int priority = 0)
            : base(GetKind(memberSymbol), null, null, null, memberSymbol.IsStatic, priority)
        {
            IsPublic = memberSymbol.DeclaredAccessibility.HasFlag(Accessibility.Public);
            var parts = memberSymbol.ToDisplayParts(SymbolDisplayFormat.MinimallyQualifiedFormat);
            HasTypeParams = CheckHasTypeParams(memberSymbol);
            Text = GetMemberName(memberSymbol, parts);
            Content = HasTypeParams ? Text + "<>" : Text;
            CommentsXml = memberSymbol.GetDocumentationCommentXml();
            Description = BuildTooltip(parts, memberSymbol);

            // MethodSignature stays null for every other symbol kind.
            if (memberSymbol.Kind == SymbolKind.Method)
                MethodSignature = BuildMethodSignature(memberSymbol as IMethodSymbol);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Throws ArgumentException for any kind other than Method or Constructor. A count of zero
        /// removes the overload note.
        /// </summary>
        internal void SetOverloadsCount(int count)
        {
            if (!IsMethod)
                throw new ArgumentException("Only Method or Constructor can have overloads!");
            BuildTooltipOverloads(count);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Fields of an enum type map to Enum, so enum members get the enum icon; other const
        /// fields map to Constant. Accessor and event add/remove methods map to their property or
        /// event kinds, while destructors and all other method kinds map to Method. Symbol kinds
        /// not listed, such as named types, give Unknown.
        /// </summary>
        private static CodeCompletionDataKind GetKind(ISymbol symbol)
        {
            switch (symbol.Kind)
            {
                case SymbolKind.Event:
                    return CodeCompletionDataKind.Event;
                case SymbolKind.Field:
                    IFieldSymbol field = symbol as IFieldSymbol;
                    if (field.ContainingType.TypeKind == TypeKind.Enum)
                    {
                        return CodeCompletionDataKind.Enum;
                    }
                    else if (field.IsConst)
                    {
                        return CodeCompletionDataKind.Constant;
                    }
                    return CodeCompletionDataKind.Field;

                case SymbolKind.Method:
                    var method = symbol as IMethodSymbol;
                    switch (method.MethodKind)
                    {
                        case MethodKind.Destructor:
                            return CodeCompletionDataKind.Method;
                        case MethodKind.Constructor:
                            return CodeCompletionDataKind.Constructor;
                        case MethodKind.DelegateInvoke:
                            return CodeCompletionDataKind.Delegate;
                        case MethodKind.PropertySet:
                        case MethodKind.PropertyGet:
                            return CodeCompletionDataKind.Property;
                        case MethodKind.EventAdd:
                        case MethodKind.EventRemove:
                            return CodeCompletionDataKind.Event;
                        default:
                            return CodeCompletionDataKind.Method;
                    }

                case SymbolKind.Property:
                    return CodeCompletionDataKind.Property;
                default:
                    return CodeCompletionDataKind.Unknown;
            }
        }

        /// <summary>
        /// Maps each display-part kind to a brush of the light scheme. Kinds not listed, such as
        /// plain text and spaces, use the default brush.
        /// </summary>
        private static Brush GetHintColor(SymbolDisplayPartKind symbolKind)
        {
            switch (symbolKind)
            {
                case SymbolDisplayPartKind.ClassName:
                case SymbolDisplayPartKind.InterfaceName:
                case SymbolDisplayPartKind.StructName:
                    return ColoringSchemes.Light.Type;
                case SymbolDisplayPartKind.EnumName:
                    return ColoringSchemes.Light.Enum;
                case SymbolDisplayPartKind.Keyword:
                    return ColoringSchemes.Light.Keyword;
                case SymbolDisplayPartKind.StringLiteral:
                    return ColoringSchemes.Light.String;
                case SymbolDisplayPartKind.NumericLiteral:
                    return ColoringSchemes.Light.Number;
                case SymbolDisplayPartKind.MethodName:
                    return ColoringSchemes.Light.Method;
                case SymbolDisplayPartKind.ParameterName:
                    return ColoringSchemes.Light.Parameter;
                case SymbolDisplayPartKind.Operator:
                case SymbolDisplayPartKind.Punctuation:
                    return ColoringSchemes.Light.Operator;
                default:
                    return ColoringSchemes.Light.Default;
            }
        }

        /// <summary>
        /// Picks the first display part whose kind matches the entry kind and returns its text; for
        /// a method displayed as "void Foo.Bar(int x)", the first MethodName part is "Bar".
        /// Constructors return the containing type's name and indexers return "this[]". Class,
        /// Struct and unlisted kinds return null.
        /// </summary>
        private string GetMemberName(ISymbol symbol, System.Collections.Generic.IEnumerable<SymbolDisplayPart> parts)
        {
            var memberKind = SymbolDisplayPartKind.Space;

            switch (Kind)
            {
                case CodeCompletionDataKind.Class:
                    break;
                case CodeCompletionDataKind.Constant:
                    memberKind = SymbolDisplayPartKind.ConstantName;
                    break;
                case CodeCompletionDataKind.Constructor:
                    return symbol.ContainingType.Name;
                case CodeCompletionDataKind.Delegate:
                    memberKind = SymbolDisplayPartKind.DelegateName;
                    break;
                case CodeCompletionDataKind.Enum:
                    memberKind = SymbolDisplayPartKind.EnumMemberName;
                    break;
                case CodeCompletionDataKind.Event:
                    memberKind = SymbolDisplayPartKind.EventName;
                    break;
                case CodeCompletionDataKind.Field:
                    memberKind = SymbolDisplayPartKind.FieldName;
                    break;
                case CodeCompletionDataKind.Interface:
                    memberKind = SymbolDisplayPartKind.InterfaceName;
                    break;
                case CodeCompletionDataKind.Method:
                    memberKind = SymbolDisplayPartKind.MethodName;
                    break;
                case CodeCompletionDataKind.Property:
                    var propSymbol = (IPropertySymbol)symbol;
                    if (propSymbol.IsIndexer)
                        return "this[]";
                    memberKind = SymbolDisplayPartKind.PropertyName;
                    break;
                case CodeCompletionDataKind.Struct:
                    break;
                default:
                    break;
            }

            if (memberKind != SymbolDisplayPartKind.Space)
            {
                // SymbolDisplayPart is a struct, so when nothing matches, FirstOrDefault yields a
                // default part whose Symbol is null, and that case falls through to null.
                var part = parts.FirstOrDefault(p => { return p.Kind == memberKind; });
                if (part.Symbol != null)
                    return part.ToString();
            }

            return null;
        }

        /// <summary>
        /// Produces the method name, or the type name for a constructor, followed by its type
        /// arguments joined by commas with no space, e.g. "Select&lt;TSource,TResult&gt;". Returns
        /// null when given null.
        /// </summary>
        private string BuildMethodSignature(IMethodSymbol methodSymbol)
        {
            if (methodSymbol != null)
            {
                var sb = new System.Text.StringBuilder(methodSymbol.MethodKind == MethodKind.Constructor ? methodSymbol.ContainingType.Name : methodSymbol.Name);

                if (methodSymbol.TypeArguments.Length > 0)
                {
                    string prefix = "<";
                    foreach (var ta in methodSymbol.TypeArguments)
                    {
                        sb.Append(prefix);
                        sb.Append(ta.Name);
                        prefix = ",";
                    }

                    sb.Append(">");
                }

                return sb.ToString();
            }

            return null;
        }

        /// <summary>
        /// Prefixes "(constant) " or "(field) " for those kinds, then adds one run per display
        /// part, each colored by its part kind.
        /// </summary>
        private object BuildTooltip(System.Collections.Generic.IEnumerable<SymbolDisplayPart> parts, ISymbol memberSymbol)
        {
            var tb = new TextBlock();

            if (Kind == CodeCompletionDataKind.Constant)
            {
                tb.Inlines.Add(new Run("(constant) "));
            }
            else if (Kind == CodeCompletionDataKind.Field)
            {
                tb.Inlines.Add(new Run("(field) "));
            }

            foreach (var part in parts)
            {
                Brush foregroundBrush = GetHintColor(part.Kind);
                var r = new Run(part.ToString()) { Foreground = foregroundBrush };
                tb.Inlines.Add(r);
            }

            if (memberSymbol is IPropertySymbol propSymb)
            {
                var propGet = propSymb.GetMethod;
                var propSet = propSymb.SetMethod;
                // Only accessors that exist are listed; for example, a property with a private
                // setter shows " { get; private set; }".
                if (propGet != null || propSet != null)
                {
                    tb.Inlines.Add(new Run(" {"));
                    BuildTooltipAccessor(tb, propGet);
                    BuildTooltipAccessor(tb, propSet);
                    tb.Inlines.Add(new Run(" }"));
                }

            }
            else if (memberSymbol is IFieldSymbol fieldSymb)
            {
                // Only const fields with a known value get the " = value" suffix; readonly or
                // plain fields show none.
                if (fieldSymb.IsConst && fieldSymb.HasConstantValue)
                {
                    SymbolDisplayPartKind? valueKind = null;
                    object fieldValue = fieldSymb.ConstantValue;

                    tb.Inlines.Add(new Run(" = ") { Foreground = GetHintColor(SymbolDisplayPartKind.Operator) });

                    // Each value is turned into its C# literal form and given the brush of a
                    // matching part kind. Null shows as the keyword null, strings are quoted,
                    // chars are single-quoted with escapes, and bools are lowercased because
                    // bool.ToString gives "True". Numbers are colored as numeric literals. A value
                    // matching none of these keeps its ToString text, and no foreground is set.
                    if (fieldValue == null)
                    {
                        valueKind = SymbolDisplayPartKind.Keyword;
                        fieldValue = "null";
                    }
                    else if (fieldValue is string)
                    {
                        valueKind = SymbolDisplayPartKind.StringLiteral;
                        fieldValue = string.Format("\"{0}\"", fieldValue);
                    }
                    else if (fieldValue is char cVal)
                    {
                        valueKind = SymbolDisplayPartKind.StringLiteral;
                        fieldValue = "'" + TranslateCharValue(cVal) + "'";
                    }
                    else if (fieldValue is bool)
                    {
                        valueKind = SymbolDisplayPartKind.Keyword;
                        fieldValue = fieldValue.ToString().ToLower();
                    }
                    else if (TypeHelper.IsNumericType(fieldValue))
                    {
                        valueKind = SymbolDisplayPartKind.NumericLiteral;
                    }

                    var r = new Run(fieldValue.ToString());
                    if (valueKind != null)
                        r.Foreground = GetHintColor(valueKind.Value);
                    tb.Inlines.Add(r);
                }
            }

            return tb;
        }

        private void BuildTooltipOverloads(int count)
        {
            if (Description is TextBlock tb)
            {
                // Looks for the run added by an earlier call so the count is updated in place. For
                // a count of 1 the text is " (+ 1 overload)", and for 3 it is " (+ 3 overloads)".
                // For 0, an existing run is removed and nothing is added. Nothing happens if
                // Description is not a TextBlock.
                var run = tb.Inlines.LastOrDefault(s => s.Name == OVERLOADS_RUN_NAME);
                if (count > 0)
                {
                    if (run == null)
                    {
                        run = new Run() { Foreground = GetHintColor(SymbolDisplayPartKind.Text), Name = OVERLOADS_RUN_NAME };
                        tb.Inlines.Add(run);
                    }
                    if (count == 1)
                        ((Run)run).Text = " (+ 1 overload)";
                    else
                        ((Run)run).Text = string.Format(" (+ {0} overloads)", count);
                }
                else if (run != null)
                {
                    tb.Inlines.Remove(run);
                }
            }
        }

        /// <summary>
        /// Renders a char the way a C# literal would. Common escapes become their backslash forms,
        /// and any other control character becomes \x with four hex digits; for example, code 27
        /// becomes \x001b. All other characters are returned unchanged.
        /// </summary>
        private static string TranslateCharValue(char c)
        {
            if (c == '\0') return "\\0";
            else if (c == '\a') return "\\a";
            else if (c == '\b') return "\\b";
            else if (c == '\n') return "\\n";
            else if (c == '\r') return "\\r";
            else if (c == '\t') return "\\t";
            else if (c == '\v') return "\\v";
            else if (char.IsControl(c)) return string.Format("\\x{0:x4}", (int)c);
            return c.ToString();
        }

        /// <summary>
        /// Writes accessibility keywords only for non-public accessors: ProtectedOrInternal yields
        /// " internal protected" and ProtectedAndInternal yields " protected private". It then adds
        /// " get;" or " set;" from the first three letters of the accessor name. A null accessor
        /// adds nothing.
        /// </summary>
        private static void BuildTooltipAccessor(TextBlock tb, IMethodSymbol accessorMethod)
        {
            if (accessorMethod != null)
            {
                var keywordBrush = GetHintColor(SymbolDisplayPartKind.Keyword);
                var access = accessorMethod.DeclaredAccessibility;
                if (access == Accessibility.Internal || access == Accessibility.ProtectedOrInternal)
                    tb.Inlines.Add(new Run(" internal") { Foreground = keywordBrush });
                if (access == Accessibility.Protected || access == Accessibility.ProtectedOrInternal || access == Accessibility.ProtectedAndInternal)
                    tb.Inlines.Add(new Run(" protected") { Foreground = keywordBrush });
                if (access == Accessibility.Private || access == Accessibility.ProtectedAndInternal)
                    tb.Inlines.Add(new Run(" private") { Foreground = keywordBrush });

                tb.Inlines.Add(new Run(" " + accessorMethod.Name.Substring(0, 3) + ";") { Foreground = keywordBrush });
            }
        }

        #endregion
    }
}
