/*
 * Generates C# source text and splices it into code held in a StringBuilder, using Roslyn to parse
 * that code and find classes. CreateEventHandler builds an empty handler method from an event
 * delegate's Invoke signature and returns its name and text. That text can be passed to
 * AddMethodToClass, which inserts it line by line before the closing brace of the class
 * CSharpAnalyzer.FindFirstClass returns. AddFieldToClasses instead rewrites the syntax tree,
 * putting one field at the top of every class, and overwrites the builder with the result. Each
 * call reparses the current text, so later calls see earlier edits.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis.CSharp;
using System.Reflection;
using Calrerix.Studio.Core.Exceptions;
using System.Windows;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis;

namespace Calrerix.Studio.Core.Code
{
    /// <summary>
    /// Pairs a parameter's Type with its name; both are fixed at construction.
    /// </summary>
    public struct MethodParam
    {
        public readonly Type Type;
        public readonly string Name;

        public MethodParam(Type type, string name)
        {
            Type = type;
            Name = name;
        }
    }
    public static class CSharpCodeCreator
    {
        /// <summary>
        /// Add a method declaration to the code.
        /// </summary>
        /// <param name="code">the code to add the method to</param>
        /// <param name="method">the declaration of the method</param>
        /// <returns>a range of where the inserted method was added in the code</returns>
        public static Range AddMethodToClass(StringBuilder code,ref string method, bool? staticClass = null)
        {
            // staticClass narrows the search: true asks for a static class, false for a non-static
            // one, null for any; the same value picks the wording of the error below.
            ClassDeclarationSyntax cds = CSharpAnalyzer.FindFirstClass(
                CSharpSyntaxTree.ParseText(code.ToString())
                .GetRoot(), staticClass);

            if(cds == null)
            {
                throw new CodeException("No appropriate {0}class found in code!",
                    staticClass == true ? "static " : staticClass == false ? "non-static " : "");
            }

            SyntaxToken lastToken = cds.GetLastToken();
            // Steps back over tokens of kind None so the brace check below looks at a real token.
            while (lastToken.IsKind(SyntaxKind.None))
                lastToken = lastToken.GetPreviousToken();

            if (!lastToken.IsKind(SyntaxKind.CloseBraceToken))
                throw new CodeException("Invalid syntax in class \"{0}\"!", CSharpAnalyzer.GetClassName(cds));

            // Method lines get one tab more than the class's closing brace.
            string indentation = CSharpAnalyzer.GetTokenIndentation(lastToken) + "\t";
            // Every insert below goes to this same offset, so each piece lands in front of text
            // inserted earlier; hence lines run last to first, and within a line the text goes in
            // before its indentation and line break.
            int lastTokenInDefinitionLine = CSharpAnalyzer.GetLineStart(lastToken);
            int inserted = 0;
            string methodDeclaration = method;
            var split = methodDeclaration.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            //Manually add lines (to control the indentation)
            for (int i = split.Length-1; i >= 0; i--)
            {
                // Empty lines at the end, met while nothing is inserted yet, become a bare line
                // break with no indentation; empty lines further up are indented like the rest.
                if (inserted == 0 && string.IsNullOrEmpty(split[i]))
                {
                    code.Insert(lastTokenInDefinitionLine, Environment.NewLine);
                    continue;
                }
                code.Insert(lastTokenInDefinitionLine, split[i]);
                code.Insert(lastTokenInDefinitionLine, indentation);
                code.Insert(lastTokenInDefinitionLine, Environment.NewLine);
                inserted += split[i].Length + indentation.Length + Environment.NewLine.Length;
            }   
            // One more line break in front of the whole block, which the 2 * NewLine offset below
            // skips.
            code.Insert(lastTokenInDefinitionLine, Environment.NewLine);
            // For "void F()", "{", "}", "" the text becomes break, break, indent+"void F()",
            // break, indent+"{", break, indent+"}", break, then the brace line; Start points at
            // the first indentation, and inserted minus one break spans from there to the last
            // "}".
            return new Range(lastTokenInDefinitionLine + 2* Environment.NewLine.Length, inserted - Environment.NewLine.Length);
        }
        public static void AddFieldToClasses(StringBuilder code,Type fieldType, string fieldName, CodeGenOptions options = CodeGenOptions.None)
        {
            AddFieldToClasses(code, fieldType.FullName, fieldName, options);
        }
        public static void AddFieldToClasses(StringBuilder code, string fieldType, string fieldName, CodeGenOptions options = CodeGenOptions.None)
        {
            SyntaxNode root = CSharpSyntaxTree.ParseText(code.ToString()).GetRoot();
            StringBuilder decl = new StringBuilder();
            decl.AppendLine();
            decl.Append(options.HasFlag(CodeGenOptions.Private) ? "private" : "public");
            decl.Append(" ");
            if (options.HasFlag(CodeGenOptions.Static))
            {
                decl.Append("static");
                decl.Append(" ");
            }
            decl.Append(fieldType);
            decl.Append(" ");
            decl.Append(fieldName);
            decl.AppendLine(";");
            // Parses the declaration inside a throwaway class so Roslyn yields a ready
            // FieldDeclarationSyntax; that one node is inserted into every class.
            FieldDeclarationSyntax field = CSharpSyntaxTree.ParseText(string.Format("class CreateField01 {{ {0} }}", decl))
                .GetRoot().DescendantNodes().OfType<FieldDeclarationSyntax>().First();
            FieldDeclarationSyntax []fields = new FieldDeclarationSyntax[] { field };
            var classes = root.DescendantNodes().OfType<ClassDeclarationSyntax>().ToList();
            // Uses the rewritten node so nested classes keep the field already added to them; a
            // class with no members gets it through AddMembers.
            root = root.ReplaceNodes(classes, (c, rewritten) =>
            {
                var firstNode = rewritten.Members.FirstOrDefault();
                return firstNode != null
                    ? rewritten.InsertNodesBefore(firstNode, fields)
                    : rewritten.AddMembers(new MemberDeclarationSyntax[] { field });
            });
            code.Clear();
            code.Append(root.GetText().ToString());
        }
        /// <summary>
        /// Create a new event handler for an event of an object
        /// </summary>
        /// <param name="d">the object the handle belongs to</param>
        /// <param name="eventName">the id of the event</param>
        /// <returns>the full code of the event handler (without namespace)</returns>
        public static HandlerCodeResult CreateEventHandler(DependencyObject d,string eventName,string handlerName,CodeGenOptions options)
        {
            // Finds the event by name on the object's runtime type; the object's Name property
            // feeds the default handler name.
            EventInfo eventInfo = d.GetType().GetEvent(eventName);
            return CreateEventHandler((string)d.GetValue(FrameworkElement.NameProperty), eventInfo, handlerName, options);
        }
        public static HandlerCodeResult CreateEventHandler(string objectName, EventInfo ei, string handlerName, CodeGenOptions options)
        {
            StringBuilder decl = new StringBuilder();
            //write public or private
            decl.Append(options.HasFlag(CodeGenOptions.Private) ? "private" : "public");
            decl.Append(" ");
            if (options.HasFlag(CodeGenOptions.Static))
            {
                decl.Append("static");
            }
            decl.Append(" ");
            // The delegate's Invoke method supplies the handler's return type and parameters.
            MethodInfo mi = ei.EventHandlerType.GetMethod("Invoke");
            //write the return type
            string returnKw;
            CSharpAnalyzer.TypeToKeyword(mi.ReturnType, out returnKw);
            // RemoveSLns strips ".Silverlight" from type names, so A.Silverlight.B becomes A.B.
            if (options.HasFlag(CodeGenOptions.RemoveSLns))
                returnKw = returnKw.Replace(".Silverlight", "");
            decl.Append(mi.ReturnType == typeof(void) ? "void" : returnKw);
            decl.Append(" ");
            if (string.IsNullOrEmpty(handlerName))
                handlerName = string.Format("{0}_{1}", objectName, ei.Name);
            decl.Append(handlerName);
            decl.Append("(");
            ParameterInfo[] pis = mi.GetParameters();
            string kw;
            for (int i = 0; i < pis.Length; i++)
            {
                if (i > 0)
                    decl.Append(", ");
                CSharpAnalyzer.TypeToKeyword(pis[i].ParameterType, out kw);
                if (options.HasFlag(CodeGenOptions.RemoveSLns))
                    kw = kw.Replace(".Silverlight", "");
                decl.Append(kw);
                decl.Append(" ");
                decl.Append(pis[i].Name);
            }
            decl.AppendLine(")");
            decl.AppendLine("{");
            // Each line ends in a break, so splitting on Environment.NewLine leaves an empty last
            // element, which AddMethodToClass turns into a bare break.
            decl.AppendLine("}");
            return new HandlerCodeResult(handlerName, decl.ToString());
        }
    }
}
