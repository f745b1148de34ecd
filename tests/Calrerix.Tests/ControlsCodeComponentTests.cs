using System;
using System.Text;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Forms.Silverlight.Controls.NDCode;
using Calrerix.Studio.Core.Code;
using Microsoft.CodeAnalysis.CSharp;
using Xunit;

namespace Calrerix.Tests
{
    /// <summary>
    /// The code component's templates and event handler targets, worked on by the code model as the code
    /// holder editor and the event handler dialog do.
    /// </summary>
    public class ControlsCodeComponentTests
    {
        /// <summary>
        /// An event source for handlers (a form control without WPF).
        /// </summary>
        public class Clock
        {
            public event EventHandler Tick;
        }

        [Fact]
        public void FormClassTemplateTakesAFieldPerControlInItsRegion()
        {
            var model = new CSharpCodeModel(CodeRes.ThisForm_wpf, ECodeFramework.WPF);
            var form = model.FindClass("ThisForm", "Calrerix.Forms.Render.Interfaces");
            Assert.True(model.IsStatic(form));

            // (a field as CreateField makes it for a control; CreateField itself has a WPF overload)
            var field = SyntaxFactory.ParseMemberDeclaration("public static Uri txtName;");
            model.AddMembersToClass("ThisForm", "Calrerix.Forms.Render.Interfaces", "Form Controls Fields", field);

            string code = model.GetCode(false);
            int region = code.IndexOf("#region Form Controls Fields", StringComparison.Ordinal);
            int declaration = code.IndexOf("public static Uri txtName;", StringComparison.Ordinal);
            int end = code.IndexOf("#endregion", StringComparison.Ordinal);
            Assert.True(region >= 0 && region < declaration && declaration < end, code);
            Assert.Empty(CSharpSyntaxTree.ParseText(code).GetDiagnostics());
        }

        [Theory]
        [InlineData("DefaultEditorCode")]
        [InlineData("DefaultEditorCode_wpf")]
        public void NewCodeHolderTakesAHandlerThatTheEventDialogThenOffers(string template)
        {
            var code = new StringBuilder(CodeRes.ResourceManager.GetString(template));
            string handler = CSharpCodeCreator.CreateEventHandler("clock", typeof(Clock).GetEvent("Tick"), null, CodeGenOptions.None).Code;

            // "Create..." of the dialog: the handler goes into the holder's (static) class
            CSharpCodeCreator.AddMethodToClass(code, ref handler, true);

            // the dialog's list of existing handlers for (object, EventArgs)
            string text = code.ToString();
            var methods = CSharpAnalyzer.FindMethods(ref text, EMethodType.Instance | EMethodType.Static, new[] { SyntaxType.Object, SyntaxType.FromType(typeof(EventArgs)) });
            Assert.Equal(new[] { "clock_Tick" }, methods);
        }

        [Fact]
        public void EventHandlerTargetsSplitIntoNameAndType()
        {
            // the form itself: the designer's validator compares targets with exactly this text
            string form = new eForm("[This form]").ToString();
            Assert.Equal("eForm [This form]", form);
            Assert.Equal("eForm", NDCode_NewEventHandlerTargetObject.NameFromDescription(form));
            Assert.Equal("[This form]", NDCode_NewEventHandlerTargetObject.TypeFromDescription(form));

            Assert.Equal("txtName", NDCode_NewEventHandlerTargetObject.NameFromDescription(" txtName [NDTextBox] "));
            Assert.Equal("", NDCode_NewEventHandlerTargetObject.NameFromDescription("[NDTextBox]"));
            Assert.Equal("", NDCode_NewEventHandlerTargetObject.TypeFromDescription("txtName"));
        }
    }
}
