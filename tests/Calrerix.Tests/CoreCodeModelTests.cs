/*
 * Exercises CSharpCodeCreator, CSharpAnalyzer and CSharpCodeModel on small C# sources built with
 * Lines. Text-based calls work on a StringBuilder or a string passed by ref. Each result is
 * checked by re-parsing it with Roslyn, which must report no diagnostics, and then by finding the
 * expected class or member in the tree. Failing calls are checked for their CodeException message
 * and for leaving the code untouched.
 */
using System;
using System.Linq;
using System.Text;
using System.Timers;
using Calrerix.Controls.Design;
using Calrerix.Studio.Core.Code;
using Calrerix.Studio.Core.Exceptions;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The C# code model of the form code-behind (004 Code/*), on real C# text: finding handler
    /// candidates, generating and inserting event handlers and fields, the class at the caret,
    /// usings. Line breaks are Environment.NewLine, as in the editor text on Windows.
    /// </summary>
    public class CoreCodeModelTests
    {
        /// <summary>
        /// Expected texts are built with the same line break the creator inserts, so substring
        /// comparisons match exactly.
        /// </summary>
        private static readonly string NL = Environment.NewLine;

        /// <summary>
        /// Every line, the last included, ends with NL, so built sources always end in a line
        /// break.
        /// </summary>
        private static string Lines(params string[] lines)
        {
            return string.Join(NL, lines) + NL;
        }

        // a form code holder: an instance helper class first, the static form class second
        private static readonly string FormCode = Lines(
            "using System;",
            "namespace Forms",
            "{",
            "\tpublic class Helper",
            "\t{",
            "\t\tpublic void Helper_Tick(object sender, System.Timers.ElapsedEventArgs e) { }",
            "\t}",
            "",
            "\tpublic static class ThisForm",
            "\t{",
            "\t\tstatic int counter;",
            "\t}",
            "}");

        /// <summary>
        /// FormCode puts the instance Helper class first, so inserting into ThisForm shows that the
        /// static class is chosen rather than the first class found.
        /// </summary>
        [Fact]
        public void EventHandlerIsGeneratedIntoTheStaticFormClassAndFoundAgain()
        {
            var elapsed = typeof(Timer).GetEvent("Elapsed");
            // CodeGenOptions.Static makes the generated handler "public static". The name is built
            // from the object name and the event name, giving timer1_Elapsed.
            HandlerCodeResult handler = CSharpCodeCreator.CreateEventHandler("timer1", elapsed, null, CodeGenOptions.Static);
            var code = new StringBuilder(FormCode);
            string method = handler.Code;

            // Passing true asks for a static target class. The returned Range locates the inserted
            // method, and the method text is passed by ref.
            Range range = CSharpCodeCreator.AddMethodToClass(code, ref method, true);

            Assert.Equal("timer1_Elapsed", handler.Name);
            // the range selects the inserted method (Start, then its length in End)
            Assert.Equal(Lines(
                    "\t\tpublic static void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)",
                    "\t\t{",
                    "\t\t}").TrimEnd(),
                code.ToString().Substring(range.Start, range.End));
            // it went into ThisForm, not into the first class
            var root = CSharpSyntaxTree.ParseText(code.ToString()).GetRoot();
            var thisForm = root.DescendantNodes().OfType<ClassDeclarationSyntax>().Single(c => c.Identifier.Text == "ThisForm");
            Assert.Contains(thisForm.Members.OfType<MethodDeclarationSyntax>(), m => m.Identifier.Text == "timer1_Elapsed");
            Assert.False(root.ContainsDiagnostics);

            string text = code.ToString();
            // Only timer1_Elapsed is found. Helper_Tick has the same parameter types, but it is an
            // instance method and EMethodType.Static excludes it.
            var handlers = CSharpAnalyzer.FindMethods(ref text, EMethodType.Static,
                new[] { SyntaxType.Object, SyntaxType.FromType(typeof(ElapsedEventArgs)) });
            Assert.Equal(new[] { "timer1_Elapsed" }, handlers);
        }

        [Fact]
        public void FindMethodsFiltersByInstanceOrStaticAndByParameterTypes()
        {
            string code = Lines(
                "class A",
                "{",
                "\tvoid OnTick(object sender, System.EventArgs e) { }",
                "\tvoid OnCount(int n, string s) { }",
                "\tvoid OnCount2(int n) { }",
                "\tstatic void Shared(object sender, System.EventArgs e) { }",
                "}");
            var tickTypes = new[] { SyntaxType.Object, SyntaxType.FromType(typeof(EventArgs)) };

            // OnTick qualifies as an instance method, and Shared is excluded for being static.
            // OnCount and OnCount2 are excluded by their parameter types.
            Assert.Equal(new[] { "OnTick" }, CSharpAnalyzer.FindMethods(ref code, EMethodType.Instance, tickTypes));
            Assert.Equal(new[] { "Shared" }, CSharpAnalyzer.FindMethods(ref code, EMethodType.Static, tickTypes));
            Assert.Equal(new[] { "OnTick", "Shared" },
                CSharpAnalyzer.FindMethods(ref code, EMethodType.Instance | EMethodType.Static, tickTypes));
            // keywords are matched by their syntax kind
            Assert.Equal(new[] { "OnCount" }, CSharpAnalyzer.FindMethods(ref code, EMethodType.Instance,
                new[] { SyntaxType.FromType(typeof(int)), SyntaxType.FromType(typeof(string)) }));
        }

        [Fact]
        public void ConstructorsOfAllClassesComeOnceBeforeTheSortedMethods()
        {
            string code = Lines(
                "class A",
                "{",
                "\tpublic A() { }",
                "\tvoid b() { }",
                "}",
                "class Z",
                "{",
                "\tZ(int i) { }",
                "\tvoid a() { }",
                "}");
            var types = EMethodType.Instance | EMethodType.Constructor;

            // Both constructors are listed (Z, then A) ahead of the methods, which are sorted by
            // name across the two classes. Z(int i) is listed although no parameter types are
            // given.
            Assert.Equal(new[] { "Z", "A", "a", "b" }, CSharpAnalyzer.FindMethods(ref code, types, new SyntaxType[0]));
            // The code model's FindMethods gives the same result as the analyzer working on the
            // raw text.
            Assert.Equal(new[] { "Z", "A", "a", "b" },
                new CSharpCodeModel(code, ECodeFramework.WPF).FindMethods(types, new SyntaxType[0]));
        }

        [Fact]
        public void EventHandlerReturnsWhatTheDelegateReturns()
        {
            var assemblyResolve = typeof(AppDomain).GetEvent("AssemblyResolve");

            // AssemblyResolve's delegate returns an Assembly and names its second parameter args.
            // The generated handler copies both, instead of using void and e.
            HandlerCodeResult handler = CSharpCodeCreator.CreateEventHandler("domain", assemblyResolve, null, CodeGenOptions.Static);

            Assert.StartsWith("public static System.Reflection.Assembly domain_AssemblyResolve(object sender, System.ResolveEventArgs args)",
                handler.Code);
        }

        /// <summary>
        /// true needs a static class and false a non-static one. With null, the unclosed class is
        /// reported as a syntax error instead.
        /// </summary>
        [Theory]
        [InlineData("class A { }", true, "No appropriate static class found in code!")]
        [InlineData("static class A { }", false, "No appropriate non-static class found in code!")]
        [InlineData("class A {", null, "Invalid syntax in class \"A\"!")]
        public void AddMethodToClassRejectsCodeWithoutAFittingClass(string source, bool? staticClass, string message)
        {
            var code = new StringBuilder(source);
            string method = "void M() { }" + NL;

            var ex = Assert.Throws<CodeException>(() => CSharpCodeCreator.AddMethodToClass(code, ref method, staticClass));

            Assert.Equal(message, ex.Message);
            // On failure the StringBuilder keeps exactly its original text.
            Assert.Equal(source, code.ToString());
        }

        [Fact]
        public void FieldIsAddedToEveryClass()
        {
            var code = new StringBuilder(Lines("class A { int y; }", "static class B { }"));

            // The type is written by its full name (System.String), not the keyword. The field
            // also goes into the non-static class A, despite the Static option.
            CSharpCodeCreator.AddFieldToClasses(code, typeof(string), "name", CodeGenOptions.Private | CodeGenOptions.Static);

            var root = CSharpSyntaxTree.ParseText(code.ToString()).GetRoot();
            Assert.False(root.ContainsDiagnostics);
            foreach (var cls in root.DescendantNodes().OfType<ClassDeclarationSyntax>())
            {
                var field = cls.Members.OfType<FieldDeclarationSyntax>().First();
                Assert.Equal("private static System.String name;", field.ToString().Trim());
            }
        }

        [Fact]
        public void FieldIsAddedAsFirstMemberOfClassesWithAttributesBaseTypesOrConstraints()
        {
            // Covers headers that end in an attribute, a base list and a type constraint. The
            // field must still land inside the class body, as its first member, ahead of y in A.
            var code = new StringBuilder(Lines("[Serializable]", "class A : System.Object { int y; }", "class G<T> where T : class { }"));

            CSharpCodeCreator.AddFieldToClasses(code, typeof(string), "name", CodeGenOptions.Private);

            var root = CSharpSyntaxTree.ParseText(code.ToString()).GetRoot();
            Assert.False(root.ContainsDiagnostics);
            Assert.All(root.DescendantNodes().OfType<ClassDeclarationSyntax>(),
                cls => Assert.Equal("private System.String name;", cls.Members.First().ToString().Trim()));
        }

        [Fact]
        public void ClassAtCaretIsTheInnermostClassAroundIt()
        {
            string code = Lines(
                "namespace N",
                "{",
                "\tclass Outer",
                "\t{",
                "\t\tint a;",
                "\t\tclass Inner { int b; }",
                "\t}",
                "}",
                "class Global { }");
            var model = new CSharpCodeModel(code, ECodeFramework.WPF);

            // The position of "int b" lies in both Outer and Inner, and the innermost class,
            // Inner, is returned.
            Assert.Equal("Inner", model.GetClassAtPosition(code.IndexOf("int b")).Identifier.Text);
            Assert.Equal("Outer", model.GetClassAtPosition(code.IndexOf("int a")).Identifier.Text);
            // The first "Global" is the class's own name, which counts as inside the class. A
            // position before any class gives null.
            Assert.Equal("Global", model.GetClassAtPosition(code.IndexOf("Global")).Identifier.Text);
            Assert.Null(model.GetClassAtPosition(code.IndexOf("namespace")));
        }

        [Fact]
        public void UsingsAreAddedAndRemoved()
        {
            var model = new CSharpCodeModel(Lines("using System;", "class A { }"), ECodeFramework.WPF);

            // New usings are appended in the order given, after the existing ones. Removing System
            // afterwards leaves only the two added usings.
            model.AddUsings("System.Timers", "System.Text");
            model.RemoveUsings("System");

            Assert.True(model.HasUsing("System.Timers"));
            Assert.True(model.HasUsing("System.Text"));
            Assert.False(model.HasUsing("System"));
            Assert.Equal(new[] { "System.Timers", "System.Text" }, model.SyntaxRoot.Usings.Select(u => u.Name.ToString()));
        }

        [Fact]
        public void ControlFieldsGoIntoTheirRegionOfTheFormClass()
        {
            // the shape of the ThisForm code the code holder compiles with the form's control fields
            string code = Lines(
                "namespace Calrerix.Forms.Render.Interfaces",
                "{",
                "\tpublic static class ThisForm",
                "\t{",
                "\t\tpublic static void Run() { }",
                "\t\t#region Form Controls Fields",
                "\t\t#endregion",
                "\t}",
                "}");
            var model = new CSharpCodeModel(code, ECodeFramework.WPF);
            // CreateField builds such fields; it cannot be called under Mono (its sibling overload
            // takes a FrameworkElement), so the test parses them.
            var fields = new[]
            {
                (FieldDeclarationSyntax)SyntaxFactory.ParseMemberDeclaration("public static System.Timers.Timer timer1;"),
                (FieldDeclarationSyntax)SyntaxFactory.ParseMemberDeclaration("public static System.Text.StringBuilder text1;")
            };

            // The region sits after Run in the input, yet the fields end up ahead of Run, in the
            // order given.
            model.AddMembersToClass("ThisForm", "Calrerix.Forms.Render.Interfaces", "Form Controls Fields", fields);

            // The output of GetCode(false) is parsed afresh, so the checks see the emitted text
            // and not only the model's in-memory tree.
            var result = new CSharpCodeModel(model.GetCode(false), ECodeFramework.WPF);
            var cls = result.FindClass("ThisForm", "Calrerix.Forms.Render.Interfaces");
            Assert.False(result.SyntaxRoot.ContainsDiagnostics);
            Assert.Equal(new[] { "timer1", "text1", "Run" }, cls.Members.Select(CSharpAnalyzer.GetMemberName));
            // the region now opens right before the fields
            Assert.Equal(cls.Members[0].GetFirstToken(), result.FindRegion(cls, "Form Controls Fields").ParentTrivia.Token);
        }
    }
}
