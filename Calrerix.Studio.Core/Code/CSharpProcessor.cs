using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Calrerix.Studio.Core.Exceptions;

namespace Calrerix.Studio.Core.Code
{
    public static class CSharpProcessor
    {
        #region Constants

        public const string COMPILE_WPF = "WPF";
        public const string COMPILE_SL = "Silverlight";

        #endregion

        #region Methods

        #region Processing

        #region Find Methods

        /// <summary>
        /// Returns list of method names that can be used e.g. for referencing an event with given name. Internally uses Microsoft's Roslyn framework to
        /// parse csharp code (C# 6).
        /// <param name="code">C# code to be searched</param>
        /// <param name="methodTypes">Specific type of methods that will be searched. Common use is to specify flags e.g. `EMethodType.Static | EMethodType.Instance`.</param>
        /// <param name="paramTypes">Specific parameter types to be found. If null, no search for parameter is done. Use null in most cases.</param>
        /// </summary>
        public static IEnumerable<string> FindMethods(ref string code, EMethodType methodTypes, IEnumerable<SyntaxType> paramTypes)
        {
            CSharpSyntaxTree tree = (CSharpSyntaxTree)CSharpSyntaxTree.ParseText(code);
            CompilationUnitSyntax root = tree.GetRoot() as CompilationUnitSyntax;

            List<string> methodNames = new List<string>();

            // foreach class in code
            foreach (ClassDeclarationSyntax cds in root.DescendantNodes().OfType<ClassDeclarationSyntax>())
            {
                IEnumerable<MethodDeclarationSyntax> methods = cds.Members.OfType<MethodDeclarationSyntax>();
                foreach (MethodDeclarationSyntax method in methods)
                {
                    bool methodStatic = method.IsStatic();
                    if (methodTypes.HasFlag(EMethodType.Instance) && !methodStatic ||
                        methodTypes.HasFlag(EMethodType.Static) && methodStatic)
                    {
                        if (method.HasParamTypes(paramTypes))
                            methodNames.Add(method.Identifier.Text);
                    }
                }
            }

            methodNames.Sort();

            // add constructors if specified
            if (methodTypes.HasFlag(EMethodType.Constructor))
            {
                foreach (ConstructorDeclarationSyntax constructor in root.DescendantNodes().OfType<ConstructorDeclarationSyntax>())
                {
                    methodNames.Insert(0, constructor.Identifier.Text);
                }
            }

            return methodNames;
        }

        #endregion

        #region Create Method

        /// <summary>
        /// Finds first suitable class in code (passed via ref). Than inserts method at the end of this class. Optionally, it can be ensured that found class is static or non-static (pass
        /// a proper bool value to `staticClass`).
        /// </summary>
        /// <param name="code">Code where the method will be inserted</param>
        /// <param name="method">Method to be inserted</param>
        /// <param name="staticClass">If not null, method will be inserted in a static class (or non-static class)</param>
        /// <returns>Returns range how the method was inserted in code</returns>
        public static Range AddMethodToClass(StringBuilder code, ref string method, bool? staticClass)
        {
            CSharpSyntaxTree tree = (CSharpSyntaxTree)CSharpSyntaxTree.ParseText(code.ToString());

            // Find first suitable class
            SyntaxNode firstClass = FindFirstClass(tree.GetRoot(), staticClass);

            if (firstClass == null)
                throw new CodeException("No appropriate {0}class found in code!", staticClass == true ? "static " : staticClass == false ? "non-static " : "");

            // Get last token in class (usually right curly brace)
            SyntaxToken lastToken = firstClass.GetLastToken();
            while (lastToken.Kind() == SyntaxKind.None)
            {
                lastToken = lastToken.GetPreviousToken(false, false, false, false);
            }

            // Finish if code invalid
            if (lastToken.Kind() != SyntaxKind.CloseBraceToken)
                throw new CodeException("Invalid syntax in class \"{0}\"!", GetClassName(firstClass));

            // Construct indentation for method and append it
            string indentation = GetTokenIndentation(lastToken) + "\t";

            // Get start of the line where last token belongs.
            int insertIdx = GetLineStart(lastToken);
            int length = 0;

            // Add method
            string[] methodLines = method.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            for (int i = methodLines.Length - 1; i >= 0; i--)
            {
                // add lines first
                if (length == 0 && string.IsNullOrEmpty(methodLines[i]))
                {
                    // trailing empty lines get no extra indentation
                    code.Insert(insertIdx, Environment.NewLine);
                }
                else
                {
                    code.Insert(insertIdx, methodLines[i]);
                    code.Insert(insertIdx, indentation);
                    code.Insert(insertIdx, Environment.NewLine);
                    length += methodLines[i].Length + indentation.Length + Environment.NewLine.Length;
                }
            }

            // New line before last brace
            code.Insert(insertIdx, Environment.NewLine);

            // Return inserted positions
            return new Range(insertIdx + 2 * Environment.NewLine.Length, length - Environment.NewLine.Length);
        }

        #endregion

        #region Add fields

        public static void AddFieldToClasses(StringBuilder code, Type fieldType, string fieldName, CodeGenOptions options)
        {
            AddFieldToClasses(code, fieldType.FullName, fieldName, options);
        }

        public static void AddFieldToClasses(StringBuilder code, string fieldType, string fieldName, CodeGenOptions options)
        {
            string codeStr = code.ToString();
            CSharpSyntaxTree tree = (CSharpSyntaxTree)CSharpSyntaxTree.ParseText(codeStr);
            SyntaxNode root = tree.GetRoot();

            // Create property code
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();

            // private/public
            sb.Append(options.HasFlag(CodeGenOptions.Private) ? "private" : "public");
            sb.Append(" ");

            // static or non-static
            if (options.HasFlag(CodeGenOptions.Static))
            {
                sb.Append("static");
                sb.Append(" ");
            }

            // Set type
            sb.Append(fieldType);
            sb.Append(" ");

            // Set name
            sb.Append(fieldName);
            sb.AppendLine(";");

            // Get code tree
            string code2 = string.Format("class CreateField01 {{ {0} }}", sb);
            CSharpSyntaxTree tree2 = (CSharpSyntaxTree)CSharpSyntaxTree.ParseText(code2);
            FieldDeclarationSyntax field = tree2.GetRoot().DescendantNodes().OfType<FieldDeclarationSyntax>().First();

            FieldDeclarationSyntax[] fields = { field };
            root = root.ReplaceNodes(root.DescendantNodes().OfType<ClassDeclarationSyntax>(), (original, classNode) =>
            {
                SyntaxNode firstChild = classNode.Members.FirstOrDefault();

                ClassDeclarationSyntax newClassNode;
                if (firstChild != null)
                {
                    newClassNode = classNode.InsertNodesBefore(firstChild, fields);
                }
                else
                {
                    newClassNode = classNode.AddMembers(field);
                }

                return newClassNode;
            });


            code.Clear();
            code.Append(root.GetText(null, Microsoft.CodeAnalysis.Text.SourceHashAlgorithm.Sha1).ToString());
        }

        #endregion

        #region Create handler

        /// <summary>
        /// Creates code for event handler for object dependencyObject and specific event eventName (e.g. MouseMove) according to options.
        /// </summary>
        /// <param name="d">Dependency object that contains event to be handled</param>
        /// <param name="eventName">Name of event to be handled</param>
        /// <param name="handlerName">If you want to specify name of a handler, pass it here and it will be used.</param>
        /// <param name="options">For setting whether it is static or non-static method etc.</param>
        /// <returns>If success, contains name of the event and actual code for handler.</returns>
        public static HandlerCodeResult CreateEventHandler(DependencyObject d, string eventName, string handlerName, CodeGenOptions options)
        {
            EventInfo ei = d.GetType().GetEvent(eventName);
            return CreateEventHandler((string)d.GetValue(FrameworkElement.NameProperty), ei, handlerName, options);
        }

        /// <summary>
        /// Creates code for event handler for object with given name and specific event according to options.
        /// </summary>
        /// <param name="objectName">Name of the object that contains event to be handled</param>
        /// <param name="ei">Event to be handled</param>
        /// <param name="handlerName">If you want to specify name of a handler, pass it here and it will be used.</param>
        /// <param name="options">For setting whether it is static or non-static method etc.</param>
        /// <returns>If success, contains name of the event and actual code for handler.</returns>
        public static HandlerCodeResult CreateEventHandler(string objectName, EventInfo ei, string handlerName, CodeGenOptions options)
        {
            // Construct definition of handler
            StringBuilder sb = new StringBuilder();

            // Public or private
            sb.Append(options.HasFlag(CodeGenOptions.Private) ? "private" : "public");
            sb.Append(" ");
            if (options.HasFlag(CodeGenOptions.Static))
                sb.Append("static");
            sb.Append(" ");

            MethodInfo mi = ei.EventHandlerType.GetMethod("Invoke");

            // Return value
            sb.Append(mi.ReturnType == typeof(void) ? "void" : TypeToKeyword(mi.ReturnType));
            sb.Append(" ");

            // Name
            if (string.IsNullOrEmpty(handlerName))
                handlerName = $"{objectName}_{ei.Name}";
            sb.Append(handlerName);
            sb.Append("(");

            // Parameters
            string typeStr;
            ParameterInfo[] pis = mi.GetParameters();
            for (int i = 0; i < pis.Length; i++)
            {
                if (i > 0)
                    sb.Append(", ");

                typeStr = TypeToKeyword(pis[i].ParameterType);
                if (options.HasFlag(CodeGenOptions.RemoveSLns))
                    typeStr = typeStr.Replace(".Silverlight", "");
                sb.Append(typeStr);
                sb.Append(" ");
                sb.Append(pis[i].Name);
            }

            sb.AppendLine(")");
            sb.AppendLine("{");
            sb.AppendLine("}");
            
            // Return values
            return new HandlerCodeResult(handlerName, sb.ToString());
        }

        #endregion

        #region Misc

        public static Type GetEventParamType(object o, string eventName, int paramIndex)
        {
            EventInfo ei = o.GetType().GetEvent(eventName);
            if (ei != null)
            {
                MethodInfo mi = ei.EventHandlerType.GetMethod("Invoke");
                if (mi != null)
                {
                    ParameterInfo[] pis = mi.GetParameters();
                    if (pis.Length > paramIndex)
                        return pis[paramIndex].ParameterType;
                }
            }

            return null;
        }

        public static bool IsInComment(ref string code, int index, IEnumerable<Range> strRanges)
        {
            return IsInLineComment(ref code, index, strRanges) || IsInMultiLineComment(ref code, index, strRanges);
        }

        public static int FindEOL(ref string code, int startingIndex)
        {
            if (startingIndex < 0 || startingIndex >= code.Length)
                throw new IndexOutOfRangeException("[startingIndex] is outside the length of the code string!");

            // Go through all the while line is not done
            while (startingIndex < code.Length && code[startingIndex] != '\n')
                startingIndex++;

            // If EOF
            if (startingIndex == code.Length)
                return -1;

            // Else return after '\n'
            return startingIndex + 1;
        }

        public static string GetCodeLine(ref string code, int index)
        {
            if (index < 0 || index >= code.Length)
                throw new IndexOutOfRangeException("[index] is outside the length of the code string!");

            int start = index - 1, end = index;
            while (start >= 0 && code[start] != '\n')
                start--;

            while (end < code.Length && code[end] != '\n')
                end++;

            if (start < 0 || code[start] == '\n')
                start++;

            if (end >= code.Length || code[end] == '\n')
                end--;

            return code.Substring(start, end - start + 1);
        }

        #endregion

        #endregion

        #region Internal routines

        private static int GetLineStart(SyntaxToken token)
        {
            while (true)
            {
                if (token.HasLeadingTrivia)
                {
                    for (int i = token.LeadingTrivia.Count - 1; i >= 0; i--)
                    {
                        SyntaxTrivia trivia = token.LeadingTrivia[i];
                        SyntaxKind kind = trivia.Kind();
                        if (kind == SyntaxKind.EndOfLineTrivia)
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
                        SyntaxTrivia trivia = token.TrailingTrivia[i];
                        SyntaxKind kind = trivia.Kind();
                        if (kind == SyntaxKind.EndOfLineTrivia)
                            return trivia.Span.End;
                    }
                }
            }
        }

        private static string GetTokenIndentation(SyntaxToken token)
        {
            if (token.SpanStart == 0 || !token.HasLeadingTrivia)
                return string.Empty;
            else
            {
                int spanEnd = token.SpanStart;
                int spanStart = spanEnd;
                for (int i = token.LeadingTrivia.Count - 1; i >= 0; i--)
                {
                    SyntaxTrivia trivia = token.LeadingTrivia[i];
                    SyntaxKind kind = trivia.Kind();
                    if (kind == SyntaxKind.WhitespaceTrivia)
                        spanStart = trivia.SpanStart;
                    else
                    {
                        break;
                    }
                }

                return token.SyntaxTree.GetText().GetSubText(new Microsoft.CodeAnalysis.Text.TextSpan(spanStart, spanEnd - spanStart)).ToString();
            }
        }

        private static SyntaxNode FindFirstClass(SyntaxNode root, bool? staticClass)
        {
            // Check if is what we were looking for
            if (root.Kind() == SyntaxKind.ClassDeclaration &&
                (!staticClass.HasValue ||
                 staticClass == true && IsStaticClass(root) ||
                 staticClass == false && !IsStaticClass(root)))
            {
                return root;
            }
            else // otherwise cycle through all child nodes
            {
                foreach (SyntaxNode node in root.ChildNodes())
                {
                    SyntaxNode result = FindFirstClass(node, staticClass);
                    if (result != null)
                        return result;
                }

                return null;
            }
        }

        private static string GetClassName(SyntaxNode node)
        {
            SyntaxToken token = node.GetFirstToken();
            while (true)
            {
                if (token.Kind() == SyntaxKind.IdentifierToken)
                    return token.ValueText;

                token = token.GetNextToken();
            }
        }

        private static bool IsStaticClass(SyntaxNode node)
        {
            SyntaxToken token = node.GetFirstToken();
            SyntaxKind kind;
            while ((kind = token.Kind()) != SyntaxKind.ClassKeyword)
            {
                if (kind == SyntaxKind.StaticKeyword)
                    return true;

                token = token.GetNextToken();
            }

            return false;
        }

        private static bool IsInLineComment(ref string code, int index, IEnumerable<Range> strRanges)
        {
            if (index < 0 || index >= code.Length)
                throw new IndexOutOfRangeException("[index] is outside the length of the code string!");

            while (index >= 0 && code[index] != '\n' && !IsInString(index, strRanges))
            {
                if (string.Compare(code, index, "//", 0, "//".Length) == 0)
                {
                    return true;
                }

                index--;
            }

            return false;
        }

        private static bool IsInMultiLineComment(ref string code, int index, IEnumerable<Range> strRanges)
        {
            if (index < 0 || index >= code.Length)
                throw new IndexOutOfRangeException("[index] is outside the length of the code string!");
            
            int mcStart = code.LastIndexOf("/*", index);
            int mcEnd = code.LastIndexOf("*/", index);

            // There is not any
            if (mcStart == -1 && mcEnd == -1)
                return false;
            
            // Exclude line comments
            while (mcStart >= 0 && IsInLineComment(ref code, mcStart, strRanges)) { mcStart = code.LastIndexOf("/*", mcStart - 1); }
            while (mcEnd >= 0 && IsInLineComment(ref code, mcEnd, strRanges)) { mcEnd = code.LastIndexOf("*/", mcEnd - 1); }

            return mcStart > mcEnd;
        }

        private static bool IsInString(int index, IEnumerable<Range> strRanges)
        {
            foreach (Range range in strRanges)
            {
                if (index > range.End)
                    return false;

                if (index > range.Start && index < range.End)
                    return true;
            }

            return false;
        }

        private static string TypeToKeyword(Type type)
        {
            switch (type.FullName)
            {
                case "System.Object":
                    return "object";
                case "System.Boolean":
                    return "bool";
                case "System.Byte":
                    return "byte";
                case "System.SByte":
                    return "sbyte";
                case "System.Int16":
                    return "short";
                case "System.Int32":
                    return "int";
                case "System.UInt16":
                    return "ushort";
                case "System.UInt32":
                    return "uint";
                case "System.Int64":
                    return "long";
                case "System.Decimal":
                    return "decimal";
                case "System.Float":
                    return "float";
                case "System.Double":
                    return "double";
                default:
                    return type.FullName.Replace("+", ".");
            }
        }

        #endregion

        #endregion
    }
}
