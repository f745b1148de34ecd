using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CSharp;

namespace Calrerix.Studio.Core.Code
{
	#region Methods

	public static class CSharpAnalyzer
	{
		public const string COMPILE_WPF = "WPF";
		public const string COMPILE_SL = "Silverlight";

		/// <summary>
		/// Finds the methods in the given code (class) by types (ret and parameter) and method types.
		/// </summary>
		/// <param name="code">A valid C# code string, containing at least the intended class definition.</param>
		/// <param name="methodTypes">Method type flags (instance, static, constructor).</param>
		/// <param name="paramTypes">Types of parameters of desired methods.</param>
		/// <returns>e.g. it could return <c>{ DecreaseTemp, IncreaseTemp }</c> given the following code:
		/// <code>
		///   namespace MyNamespace { class TempControl {
		///     private float temp;
		///     public void DecreaseTemp(float degreeC) { temp -= degreeC; }
		///     public void IncreaseTemp(float degreeC) { temp += degreeC; }
		///   } }
		/// </code>
		/// </returns>
		public static IEnumerable<string> FindMethods(ref string code, EMethodType methodTypes, IEnumerable<SyntaxType> paramTypes)
		{
			// Roslyn parsing is tolerant, so code with syntax errors still yields a tree, and the
			// methods it recovers are listed.
			var root = CSharpSyntaxTree.ParseText(code).GetRoot() as CompilationUnitSyntax;

			var result = new List<string>();
			// DescendantNodes also visits nested classes, while Members gives only each class's
			// own methods, so methods of every class at any depth are collected; an overloaded
			// name is added once per overload.
			foreach (var classDec in root.DescendantNodes().OfType<ClassDeclarationSyntax>())
			{
				foreach (var method in classDec.Members.OfType<MethodDeclarationSyntax>())
				{
					bool isStatic = method.IsStatic();
					// A method is kept when its kind matches a requested flag: Instance|Static
					// keeps both kinds, and Static alone drops instance methods. Constructors are
					// handled separately below.
					if ((methodTypes.HasFlag(EMethodType.Instance) && !isStatic) || (methodTypes.HasFlag(EMethodType.Static) && isStatic))
					{
						if (method.HasParamTypes(paramTypes))
							result.Add(method.Identifier.Text);
					}
				}
			}

			// Only method names are sorted. Constructor names are then inserted at index 0 one at
			// a time, so they come before the methods in reverse order of appearance, and
			// constructors from every class in the code are included.
			result.Sort();
			if (methodTypes.HasFlag(EMethodType.Constructor))
			{
				foreach (var method in root.DescendantNodes().OfType<ConstructorDeclarationSyntax>())
					result.Insert(0, method.Identifier.Text);
			}

			return result;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// True only for Nullable&lt;T&gt; constructions such as int?, whose underlying type is
		/// int.
		/// </summary>
		internal static bool IsTypeNullable(Type type)
		{
			return type.IsConstructedGenericType && Nullable.GetUnderlyingType(type) != null;
		}

		/// <summary>
		/// Reads the parameters of the event delegate's Invoke method, e.g. for a
		/// RoutedEventHandler index 1 gives RoutedEventArgs. Returns null when the public event is
		/// not found or the index is past the last parameter.
		/// </summary>
		public static Type GetEventParamType(object o, string eventName, int paramIndex)
		{
			var ei = o.GetType().GetEvent(eventName);
			if (ei != null)
			{
				var invoker = ei.EventHandlerType.GetMethod("Invoke");
				if (invoker != null)
				{
					var paramInfos = invoker.GetParameters();
					if (paramInfos.Length > paramIndex)
						return paramInfos[paramIndex].ParameterType;
				}
			}

			return null;
		}

		#endregion

		#region Analyze

		/// <summary>
		/// Offsets are zero-based into code; strRanges marks string literals, so comment markers
		/// inside them are not counted.
		/// </summary>
		public static bool IsInComment(ref string code, int index, IEnumerable<Range> strRanges)
		{
			return IsInLineComment(ref code, index, strRanges)
				|| IsInMultiLineComment(ref code, index, strRanges);
		}

		/// <summary>
		/// Returns the offset just past the next '\n' at or after startingIndex, or -1 when none
		/// follows, e.g. in "ab\ncd" start 0 gives 3 and start 3 gives -1. A string ending in '\n'
		/// can yield code.Length, which this method rejects as a start.
		/// </summary>
		public static int FindEOL(ref string code, int startingIndex)
		{
			if (startingIndex < 0 || startingIndex >= code.Length)
				throw new IndexOutOfRangeException("[startingIndex] is outside the length of the code string!");

			while (startingIndex < code.Length && code[startingIndex] != '\n')
				startingIndex++;

			if (startingIndex != code.Length)
				startingIndex++;
			else
				startingIndex = -1;

			return startingIndex;
		}

		/// <summary>
		/// Returns the whole line holding index, without its '\n' (a '\r' before it stays). An
		/// index on a '\n' belongs to the line that newline ends: in "ab\ncd" index 3 gives "cd"
		/// and index 2 gives "ab".
		/// </summary>
		public static string GetCodeLine(ref string code, int index)
		{
			if (index < 0 || index >= code.Length)
				throw new IndexOutOfRangeException("[index] is outside the length of the code string!");

			int getStart, getStop;

			getStop = index;
			getStart = index - 1;
			while (getStart >= 0 && code[getStart] != '\n')
				getStart--;

			while (getStop < code.Length && code[getStop] != '\n')
				getStop++;

			// Both scans stop on a '\n' or run past an end. These steps move the bounds back
			// inside the line, so the Substring length is getStop - getStart + 1.
			if (getStart < 0 || code[getStart] == '\n') getStart++;

			if (getStop >= code.Length || code[getStop] == '\n')
				getStop--;

			return code.Substring(getStart, getStop - getStart + 1);
		}


		/// <summary>
		/// Gives the first declarator's name for fields (so "int a, b;" gives "a") and the
		/// identifier for properties and methods. Every other member kind, and a field with no
		/// declarators, gives null.
		/// </summary>
		public static string GetMemberName(MemberDeclarationSyntax memberSyntax)
		{
			var fieldSyntax = memberSyntax as FieldDeclarationSyntax;
			if (fieldSyntax != null)
			{
				var firstChild = fieldSyntax.Declaration.Variables.FirstOrDefault();
				if (firstChild != null)
					return firstChild.Identifier.ValueText;
			}
			else
			{
				var propertySyntax = memberSyntax as PropertyDeclarationSyntax;
				if (propertySyntax != null)
					return propertySyntax.Identifier.ValueText;
				else
				{
					var methodSyntax = memberSyntax as MethodDeclarationSyntax;
					if (methodSyntax != null)
						return methodSyntax.Identifier.ValueText;
				}
			}

			return null;
		}

		public static string GetTypeName(TypeSyntax typeSyntax)
		{
			return typeSyntax.ToString();
		}

		/// <summary>
		/// Covers class, struct, interface and enum declarations and returns the bare identifier
		/// without type parameters; other nodes and null input give null.
		/// </summary>
		public static string GetTypeName(SyntaxNode typeSyntax)
		{
			if (typeSyntax != null)
			{
				var aTypeSyntax = typeSyntax as BaseTypeDeclarationSyntax;
				if (aTypeSyntax != null)
					return aTypeSyntax.Identifier.ValueText;
			}
			return null;
		}

		public static bool IsConst(MemberDeclarationSyntax memberSyntax)
		{
			var fieldSyntax = memberSyntax as FieldDeclarationSyntax;
			if (fieldSyntax != null)
				return fieldSyntax.HasModifier(SyntaxKind.ConstKeyword);
			return false;
		}

		public static bool IsMemberPublic(MemberDeclarationSyntax memberSyntax)
		{
			return memberSyntax.HasModifier(SyntaxKind.PublicKeyword);
		}

		/// <summary>
		/// Constants count as static because they are reached through the type.
		/// </summary>
		public static bool IsMemberStatic(MemberDeclarationSyntax memberSyntax)
		{
			return memberSyntax.HasModifier(SyntaxKind.StaticKeyword)
				|| memberSyntax.HasModifier(SyntaxKind.ConstKeyword);
		}

		/// <summary>
		/// The summary is null when the member has no leading trivia, no doc comment, no summary
		/// element, or XML that fails to parse.
		/// </summary>
		public static string TryGetMemberSummary(MemberDeclarationSyntax memberSyntax)
		{
			return memberSyntax.HasLeadingTrivia
				? DocumentationComments.ParseTrivia(memberSyntax.GetLeadingTrivia()).Summary
				: null;
		}

		public static bool IsDocumentationComment(string line)
		{
			return false;
		}

		/// <summary>
		/// Walks back from the token through its own leading trivia, then through the trailing and
		/// leading trivia of each earlier token. It returns the position just after the nearest
		/// end-of-line, which is where the token's line begins, or 0 on reaching the start of the
		/// file.
		/// </summary>
		internal static int GetLineStart(SyntaxToken token)
		{
			while (true)
			{
				if (token.HasLeadingTrivia)
				{
					for (int i = token.LeadingTrivia.Count - 1; i >= 0; i--)
					{
						var trivia = token.LeadingTrivia[i];
						if (trivia.Kind() == SyntaxKind.EndOfLineTrivia)
							return trivia.Span.End;
					}
				}

				token = token.GetPreviousToken();
				if (token.Kind() == SyntaxKind.None)
					return 0;
				if (token.HasTrailingTrivia)
				{
					for (int i = token.TrailingTrivia.Count - 1; i >= 0; i--)
					{
						var trivia = token.TrailingTrivia[i];
						if (trivia.Kind() == SyntaxKind.EndOfLineTrivia)
							return trivia.Span.End;
					}
				}
			}
		}

		/// <summary>
		/// Collects the unbroken run of whitespace trivia directly before the token, e.g. leading
		/// trivia [end-of-line, four spaces] gives the four spaces. The result is empty when the
		/// token starts the file, has no leading trivia, or directly follows a newline or comment.
		/// </summary>
		internal static string GetTokenIndentation(SyntaxToken token)
		{
			if (token.SpanStart == 0 || !token.HasLeadingTrivia)
				return string.Empty;

			SyntaxTrivia lastWhiteSpace;
			int end = token.SpanStart;
			int start = end;

			for (int i = token.LeadingTrivia.Count - 1; i >= 0; i--)
			{
				lastWhiteSpace = token.LeadingTrivia[i];
				if (lastWhiteSpace.Kind() != SyntaxKind.WhitespaceTrivia)
					break;
				start = lastWhiteSpace.SpanStart;
			}

			return token.SyntaxTree.GetText().GetSubText(new TextSpan(start, end - start)).ToString();
		}

		/// <summary>
		/// Returns the first matching class in depth-first document order: null accepts any class,
		/// true only static classes and false only non-static ones. Returns null when no class
		/// matches.
		/// </summary>
		public static ClassDeclarationSyntax FindFirstClass(SyntaxNode root, bool? staticClass)
		{
			foreach (var classSyntaxNode in root.DescendantNodes().OfType<ClassDeclarationSyntax>())
			{
				if (staticClass != null
					&& (staticClass == true && !classSyntaxNode.IsStatic()
					|| staticClass == false && classSyntaxNode.IsStatic()))
					continue;
				return classSyntaxNode;
			}
			return null;
		}

		internal static string GetClassName(ClassDeclarationSyntax classNode)
		{
			return classNode.Identifier.ValueText;
		}


		#endregion

		#region Private

		/// <summary>
		/// Scans back from index to the line's '\n', looking for "//" starting at each position, so
		/// an index on the first slash counts. The scan stops with false at the first offset that
		/// lies inside a string range.
		/// </summary>
		private static bool IsInLineComment(ref string code, int index, IEnumerable<Range> strRanges)
		{
			if (index < 0 || index >= code.Length)
				throw new IndexOutOfRangeException("[index] is outside the length of the code string!");

			while (index >= 0 && code[index] != '\n' && !IsInString(index, strRanges))
			{
				if (string.Compare(code, index, "//", 0, "//".Length) == 0)
					return true;
				index--;
			}

			return false;
		}

		private static bool IsInMultiLineComment(ref string code, int index, IEnumerable<Range> strRanges)
		{
			if (index < 0 || index >= code.Length)
				throw new IndexOutOfRangeException("[index] is outside the length of the code string!");

			int openIndex  = code.LastIndexOf("/*", index);
			int closeIndex = code.LastIndexOf("*/", index);

			if (openIndex == -1 && closeIndex == -1)
				return false;

			while (openIndex >= 0 && IsInLineComment(ref code, openIndex, strRanges))
				openIndex = code.LastIndexOf("/*", openIndex - 1);

			while (closeIndex >= 0 && IsInLineComment(ref code, closeIndex, strRanges))
				closeIndex = code.LastIndexOf("*/", closeIndex - 1);

			return openIndex > closeIndex;
		}

		/// <summary>
		/// An offset equal to a range's Start or End is not inside, so the bounding characters
		/// count as code. The loop returns false as soon as it meets a range that ends before
		/// index.
		/// </summary>
		private static bool IsInString(int index, IEnumerable<Range> strRanges)
		{
			foreach (var strRange in strRanges)
			{
				if (index > strRange.End)
					return false;

				if (index > strRange.Start && index < strRange.End)
					return true;
			}

			return false;
		}

		/// <summary>
		/// CSharpCodeProvider prints built-in types by keyword: typeof(int) gives "int", which
		/// differs from "System.Int32", so the method returns true.
		/// </summary>
		public static bool TypeToKeyword(Type type, out string keyword)
		{
			using (var provider = new CSharpCodeProvider())
			{
				var typeRef = new CodeTypeReference(type);
				keyword = provider.GetTypeOutput(typeRef);
				return keyword != type.FullName;
			}
		}

		#endregion
	}
}
