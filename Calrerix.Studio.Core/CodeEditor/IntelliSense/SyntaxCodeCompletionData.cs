/*
 * A completion entry built from a member's C# syntax rather than from a compiled type. The syntax
 * constructor works out kind, icon, visibility, static flag and generic-ness through
 * CSharpAnalyzer and the helpers below. It then sets the display text and a coloured WPF TextBlock
 * tooltip. The tooltip shows a signature for fields, properties and methods, colouring keywords,
 * type names and string literals from the light scheme, followed by the member's summary when
 * there is one. The other constructor just passes ready-made values to the base class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using System.Collections.Immutable;
using Calrerix.Studio.Core.Code;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Calrerix.Studio.Core.CodeEditor.IntelliSense
{
    public class SyntaxCodeCompletionData : CodeCompletionData
    {
        /// <summary>
        /// Parameters of the method this entry was built from; left null for non-methods and set
        /// only once.
        /// </summary>
        IList<ParameterSyntax> _firstMethodParams;

        #region Constructors

        public SyntaxCodeCompletionData(CodeCompletionDataKind kind, string text, object content, object description, bool isStatic, double priority = 0) 
            : base(kind, text, content, description, isStatic, priority)
        {

        }

        /// <summary>
        /// Kind goes to the base as Unknown and is corrected in the body, because the instance
        /// method TranslateKind can't be called inside the base constructor call.
        /// </summary>
        public SyntaxCodeCompletionData(MemberDeclarationSyntax memberSyntax, double priority = 0)
            : base(CodeCompletionDataKind.Unknown, CSharpAnalyzer.GetMemberName(memberSyntax), null, null, CSharpAnalyzer.IsMemberStatic(memberSyntax), priority)
        {
            Kind = TranslateKind(memberSyntax);
            // Image depends on Kind, so it must be set after TranslateKind.
            Image = GetImage(Kind);            
            IsPublic = CSharpAnalyzer.IsMemberPublic(memberSyntax);

            MethodDeclarationSyntax methodSyntax = memberSyntax as MethodDeclarationSyntax;
            if (methodSyntax != null)
            {
                // With no type parameter list the null-conditional yields null, and null > 0 is
                // false, so non-generic methods get false.
                HasTypeParams = methodSyntax.TypeParameterList?.Parameters.Count > 0;

                GetMethodParamsInfo(methodSyntax);
            }

            // Generic methods are shown as Name<>, so Select with one type parameter appears as
            // Select<>.
            Content = HasTypeParams ? Text + "<>" : Text;
            Description = BuildTooltip(memberSyntax);
        }

        /// <summary>
        /// Assembles the tooltip as a sequence of Runs: type, declaring type name, a dot, the
        /// member name, then detail for that member kind. Each of field, property and method is
        /// tested in turn; any other member gets only its summary. Returns null when nothing was
        /// added, so such a member without a summary has no tooltip.
        /// </summary>
        private TextBlock BuildTooltip(MemberDeclarationSyntax memberSyntax)
        {
            TextBlock description = new TextBlock();

            FieldDeclarationSyntax fieldSyntax = memberSyntax as FieldDeclarationSyntax;
            if (fieldSyntax != null)
            {
                // A const field is labelled "(constant)" and later shows its initializer after " =
                // "; any other field is labelled "(field)".
                bool isConst = CSharpAnalyzer.IsConst(memberSyntax);

                if (isConst)
                {
                    description.Inlines.Add(new Run("(constant) "));
                }
                else
                {
                    description.Inlines.Add(new Run("(field) "));
                }

                BuildTooltipAddType(description, fieldSyntax.Declaration.Type);

                description.Inlines.Add(new Run(CSharpAnalyzer.GetTypeName(fieldSyntax.Parent)) { Foreground = ColoringSchemes.Light.Type });
                description.Inlines.Add(new Run("."));
                // Only the first declarator is shown, so for int a, b; the tooltip names a.
                description.Inlines.Add(new Run(fieldSyntax.Declaration.Variables[0].Identifier.ValueText));

                if (isConst)
                {
                    description.Inlines.Add(new Run(" = "));

                    // The initializer is shown as its source text. Text starting with a quote or
                    // @-quote is coloured as a string, so "abc" is coloured and 42 stays plain.
                    string value = fieldSyntax.Declaration.Variables[0]?.Initializer.Value.ToString();
                    if (value.StartsWith("\"") || value.StartsWith("@\""))
                    {
                        description.Inlines.Add(new Run(value) { Foreground = ColoringSchemes.Light.String });
                    }
                    else
                    {
                        description.Inlines.Add(new Run(value));
                    }
                }
            }

            PropertyDeclarationSyntax propertySyntax = memberSyntax as PropertyDeclarationSyntax;
            if (propertySyntax != null)
            {
                BuildTooltipAddType(description, propertySyntax.Type);

                description.Inlines.Add(new Run(CSharpAnalyzer.GetTypeName(propertySyntax.Parent)) { Foreground = ColoringSchemes.Light.Type });
                description.Inlines.Add(new Run("."));
                description.Inlines.Add(new Run(propertySyntax.Identifier.ValueText));
                description.Inlines.Add(new Run(" { "));

                // An expression-bodied property has no accessor list and is shown as { get; }.
                if (propertySyntax.AccessorList == null)
                {
                    description.Inlines.Add(new Run("get") { Foreground = ColoringSchemes.Light.Keyword });
                    description.Inlines.Add(new Run("; "));
                }

                var accessorsList = propertySyntax.AccessorList?.Accessors ?? default(SyntaxList<AccessorDeclarationSyntax>);
                foreach (var accessor in accessorsList)
                {
                    // Accessor modifiers come before the keyword, giving for example { get;
                    // private set; }.
                    foreach (var modifier in accessor.Modifiers)
                    {
                        description.Inlines.Add(new Run(modifier.ValueText + " ") { Foreground = ColoringSchemes.Light.Keyword });
                    }

                    description.Inlines.Add(new Run(accessor.Keyword.ValueText) { Foreground = ColoringSchemes.Light.Keyword });
                    description.Inlines.Add(new Run("; "));
                }

                description.Inlines.Add(new Run("}"));
            }

            MethodDeclarationSyntax methodSyntax = memberSyntax as MethodDeclarationSyntax;
            if (methodSyntax != null)
            {
                BuildTooltipAddType(description, methodSyntax.ReturnType);

                description.Inlines.Add(new Run(CSharpAnalyzer.GetTypeName(methodSyntax.Parent)) { Foreground = ColoringSchemes.Light.Type });
                description.Inlines.Add(new Run("."));
                description.Inlines.Add(new Run(methodSyntax.Identifier.ValueText));

                // first marks whether a separator is needed; it is reset before the parameter list
                // so commas there start fresh.
                bool first = true;
                if (methodSyntax.TypeParameterList != null)
                {
                    description.Inlines.Add(new Run("<"));
                    foreach (var item in methodSyntax.TypeParameterList.Parameters)
                    {
                        if (!first) description.Inlines.Add(new Run(","));
                        description.Inlines.Add(new Run(item.Identifier.ValueText) { Foreground = ColoringSchemes.Light.Type });
                        first = false;
                    }
                    description.Inlines.Add(new Run(">"));
                }

                first = true;
                description.Inlines.Add(new Run("("));
                foreach (var item in methodSyntax.ParameterList.Parameters)
                {
                    if (!first) description.Inlines.Add(new Run(", "));
                    first = false;
                    foreach (var modifier in item.Modifiers)
                    {
                        description.Inlines.Add(new Run(modifier.ValueText + " ") { Foreground = ColoringSchemes.Light.Keyword });
                    }

                    BuildTooltipAddType(description, item.Type);

                    description.Inlines.Add(new Run(item.Identifier.ValueText));
                }
                description.Inlines.Add(new Run(")"));

                // The overload note appears only when MethodOverloads holds more than one entry,
                // and it shows the full count.
                if (MethodOverloads != null && MethodOverloads.Count > 1)
                {
                    description.Inlines.Add(new Run($" (+ {MethodOverloads.Count} overloads)"));
                }
            }

            // The summary, if any, goes on its own line below the signature.
            string summary = CSharpAnalyzer.TryGetMemberSummary(memberSyntax);

            if (summary != null)
            {
                description.Inlines.Add(new LineBreak());
                description.Inlines.Add(new Run(summary));
            }

            return description.Inlines.Count > 0 ? description : null;
        }

        /// <summary>
        /// Appends a type, coloured by its syntax shape. Keywords like int get the keyword colour,
        /// simple and generic names get the type colour, and qualified names colour only their last
        /// part. Nullable, generic and array types recurse on their inner types with addSpace
        /// false, so List&lt;int?&gt; has no stray spaces inside. Any other shape is printed as its
        /// source text. The trailing space separates the type from the name that follows.
        /// </summary>
        private void BuildTooltipAddType(TextBlock description, TypeSyntax type, bool addSpace = true)
        {       
            var predefinedType = type as PredefinedTypeSyntax;
            if (predefinedType != null)
            {
                description.Inlines.Add(new Run(predefinedType.Keyword.ValueText) { Foreground = ColoringSchemes.Light.Keyword });
            }
            else if (type is IdentifierNameSyntax)
            {
                description.Inlines.Add(new Run(((IdentifierNameSyntax)type).Identifier.ValueText) { Foreground = ColoringSchemes.Light.Type });
            }
            else if (type is QualifiedNameSyntax)
            {
                description.Inlines.Add(new Run(((QualifiedNameSyntax)type).Left.ToString()));
                description.Inlines.Add(new Run("."));
                description.Inlines.Add(new Run(((QualifiedNameSyntax)type).Right.ToString()) { Foreground = ColoringSchemes.Light.Type });
            }
            else if (type is NullableTypeSyntax)
            {
                BuildTooltipAddType(description, ((NullableTypeSyntax)type).ElementType, false);
                description.Inlines.Add(new Run("?"));
            }
            else if (type is GenericNameSyntax)
            {
                description.Inlines.Add(new Run(((GenericNameSyntax)type).Identifier.ValueText) { Foreground = ColoringSchemes.Light.Type });
                description.Inlines.Add(new Run("<"));
                bool first = true;
                foreach (var item in ((GenericNameSyntax)type).TypeArgumentList.Arguments)
                {
                    if (!first)
                    {
                        description.Inlines.Add(new Run(","));
                    }
                    BuildTooltipAddType(description, item, false);
                    first = false;
                }

                description.Inlines.Add(new Run(">"));
            }
            else if (type is ArrayTypeSyntax)
            {
                BuildTooltipAddType(description, ((ArrayTypeSyntax)type).ElementType, false);
                foreach (var rank in ((ArrayTypeSyntax)type).RankSpecifiers)
                {
                    // Spaces are removed from each rank specifier, so int[ , ] is shown as int[,].
                    description.Inlines.Add(new Run(rank.ToString().Replace(" ", "")));
                }
            }
            else
            {
                description.Inlines.Add(new Run(type.ToString()));
            }

            if (addSpace)
            {
                description.Inlines.Add(new Run(" "));
            }
        }

        private void GetMethodParamsInfo(MethodDeclarationSyntax methodSyntax)
        {
            // The guard keeps the first method's parameters if this is called again.
            if (_firstMethodParams == null)
            {
                _firstMethodParams = new List<ParameterSyntax>();
                foreach (var item in methodSyntax.ParameterList.Parameters)
                {
                    _firstMethodParams.Add(item);
                }
            }
        }

        private CodeCompletionDataKind TranslateKind(MemberDeclarationSyntax memberSyntax)
        {
            // Checked before the switch so const fields become Constant instead of Field.
            if (CSharpAnalyzer.IsConst(memberSyntax)) return CodeCompletionDataKind.Constant;

            // Declaration kinds with no case here map to Unknown.
            switch (memberSyntax.Kind())
            {
                case SyntaxKind.ClassDeclaration: return CodeCompletionDataKind.Class;
                case SyntaxKind.StructDeclaration: return CodeCompletionDataKind.Struct;
                case SyntaxKind.InterfaceDeclaration: return CodeCompletionDataKind.Interface;
                case SyntaxKind.EnumDeclaration: return CodeCompletionDataKind.Enum;
                case SyntaxKind.FieldDeclaration: return CodeCompletionDataKind.Field;
                case SyntaxKind.ConstantPattern: return CodeCompletionDataKind.Constant;
                case SyntaxKind.MethodDeclaration: return CodeCompletionDataKind.Method;
                case SyntaxKind.PropertyDeclaration: return CodeCompletionDataKind.Property;
                case SyntaxKind.EventFieldDeclaration: return CodeCompletionDataKind.Event;
                case SyntaxKind.DelegateDeclaration: return CodeCompletionDataKind.Delegate;
            }

            return CodeCompletionDataKind.Unknown;
        }

        #endregion
    }
}
