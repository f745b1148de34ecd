/*
 * Roslyn C# syntax helpers for code generation. Two edit methods return a new root: one inserts
 * fields after a region directive, the other renames a type's references. The rest answer
 * questions about declarations and comment trivia. Syntax trees are immutable, so callers must
 * keep working with the returned root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Calrerix.Studio.Core.Code
{
	internal static class CodeExtensions
	{
		/// <summary>
		/// Inserts the fields as members right after the region directive, in the class that holds the region.
		/// </summary>
		public static TRoot InsertFieldsAfterRegion<TRoot>(this TRoot root, RegionDirectiveTriviaSyntax region, FieldDeclarationSyntax[] fields) where TRoot : SyntaxNode
		{
			// Split the trivia of the token holding the region, so the fields follow the region directive
			var token = region.ParentTrivia.Token;
			// The directive is leading trivia of the next token. The trivia up to and including it
			// goes to the first field, and the rest stays on the token, e.g. [indent, #region,
			// indent] gives splitIndex 2.
			int splitIndex = token.LeadingTrivia.IndexOf(region.ParentTrivia) + 1;
			// Takes the nearest class whose body contains the token; First throws when no
			// enclosing class body holds the region.
			var classDeclaration = token.Parent.AncestorsAndSelf().OfType<ClassDeclarationSyntax>().First(c => c.OpenBraceToken.Span.End <= token.SpanStart);
			// The count of members starting before the token is the insertion index, so the fields
			// land where the region sits.
			int index = classDeclaration.Members.Count(m => m.SpanStart < token.SpanStart);
			var newClass = classDeclaration.ReplaceToken(token, token.WithLeadingTrivia(token.LeadingTrivia.Skip(splitIndex)));
			var inserted = fields.Select((f, i) => i == 0 ? f.WithLeadingTrivia(token.LeadingTrivia.Take(splitIndex)) : f);
			return root.ReplaceNode(classDeclaration, newClass.WithMembers(newClass.Members.InsertRange(index, inserted)));
		}

		/// <summary>
		/// Replaces the type names and member access expressions under <paramref name="scope"/> that reference the old type.
		/// </summary>
		public static TRoot ReplaceTypeName<TRoot>(this TRoot root, SyntaxNode scope, string typeNameOld, string typeNameNew) where TRoot : SyntaxNode
		{
			// Matching uses the node text without trivia, so only the exact spelling typeNameOld
			// matches: "Foo" does not match "Ns.Foo".
			var nodes = scope.DescendantNodes().Where(n => (n is NameSyntax || n is MemberAccessExpressionSyntax) && n.ToString() == typeNameOld).ToList();
			// Names are reparsed as names and other expressions as expressions, so each
			// replacement fits its slot; the original trivia is kept.
			return root.ReplaceNodes(nodes, (original, rewritten) =>
				(rewritten is NameSyntax ? SyntaxFactory.ParseName(typeNameNew) : SyntaxFactory.ParseExpression(typeNameNew)).WithTriviaFrom(rewritten));
		}

		public static bool IsStatic(this MethodDeclarationSyntax methodSyntax)
		{
			SyntaxTokenList? modifiers = methodSyntax.Modifiers;

			if (modifiers != null)
			{
				foreach (var mod in modifiers.Value)
				{
					if (mod.IsKind(SyntaxKind.StaticKeyword)) return true;
				}
			}

			return false;
		}

		public static bool HasModifier(this MemberDeclarationSyntax memberSyntax, SyntaxKind modifierKind)
		{
			// Only fields, properties and methods are checked; any other member kind gives false.
			SyntaxTokenList? modifiers = null;
			switch (memberSyntax)
			{
				case FieldDeclarationSyntax f: modifiers = f.Modifiers; break;
				case PropertyDeclarationSyntax p: modifiers = p.Modifiers; break;
				case MethodDeclarationSyntax m: modifiers = m.Modifiers; break;
			}

			if (modifiers != null)
			{
				foreach (var mod in modifiers.Value)
				{
					if (mod.IsKind(modifierKind)) return true;
				}
			}

			return false;
		}

		public static bool IsStatic(this ClassDeclarationSyntax classSyntax)
		{
			foreach (var mod in classSyntax.Modifiers)
				if (mod.IsKind(SyntaxKind.StaticKeyword)) return true;
			return false;
		}

		public static bool HasParamTypes(this MethodDeclarationSyntax methodSyntax, IEnumerable<SyntaxType> paramTypes)
		{
			int count = paramTypes.Count();
			// The parameter counts must be equal, so a search for (object, EventArgs) rejects a
			// one-parameter method.
			if (count != methodSyntax.ParameterList.Parameters.Count) return false;

			for (int i = 0; i < count; i++)
			{
				var searchType = paramTypes.ElementAt(i);
				var actualType = methodSyntax.ParameterList.Parameters[i].Type;
				var pts = actualType as PredefinedTypeSyntax;

				// A parameter not written as a keyword is compared by its trimmed source text with
				// the full type name, so "System.EventArgs" matches but a bare "EventArgs" does
				// not.
				if (pts == null)
				{
					if (actualType.GetText().ToString().Trim() != searchType.Type.FullName)
						return false;
				}
				else if (!searchType.Alias.HasValue || !pts.Keyword.IsKind(searchType.Alias.Value))
					return false;
			}
			return true;
		}

		public static bool IsKindComment(this SyntaxTrivia trivia)
		{
			var kind = trivia.Kind();
			if (
				kind == SyntaxKind.SingleLineCommentTrivia ||
				kind == SyntaxKind.MultiLineCommentTrivia ||
				kind == SyntaxKind.SingleLineDocumentationCommentTrivia ||
				kind == SyntaxKind.MultiLineDocumentationCommentTrivia)
			{
				return true;
			}
			return false;
		}

		public static bool IsKindMultilineComment(this SyntaxTrivia trivia)
		{
			var kind = trivia.Kind();
			if (
				kind == SyntaxKind.MultiLineCommentTrivia ||
				kind == SyntaxKind.MultiLineDocumentationCommentTrivia)
			{
				return true;
			}
			return false;
		}

		public static bool IsMultiLine(this SyntaxTrivia trivia)
		{
			var startLine = trivia.GetLocation().GetMappedLineSpan().StartLinePosition.Line;
			var spanLines = trivia.GetLocation().GetMappedLineSpan().EndLinePosition.Line - startLine;
			return spanLines >= 1 ? true : false;
		}

		public static int GetLineSpan(this SyntaxTrivia trivia)
		{
			var startLine = trivia.GetLocation().GetMappedLineSpan().StartLinePosition.Line;
			var spanLines = trivia.GetLocation().GetMappedLineSpan().EndLinePosition.Line;
			return spanLines - startLine + 1;
		}
	}
}
