/*
 * Checks the event handlers of every NDCodeDesign element on a component panel before the designer
 * saves controls, and lets the user decide whether to save anyway. ValidateNDCodes gathers Result
 * records from ValidateDefinitions for each code element and returns true at once when none are
 * found. Otherwise it hands them to AskUserToContinue, which builds a grouped warning and turns
 * the Yes/No reply into the return value. GetResultTypeText supplies the heading for each
 * ResultType group.
 */
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core;
using Calrerix.XAML.Designer.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Calrerix.XAML.Designer.Editors
{
    static class DesignerValidator
    {
        /// <summary>
        /// Validate Calrerix code.
        /// </summary>
        /// <returns>
        /// Should designer continue with controls saving.
        /// </returns>
        public static bool ValidateNDCodes(ComponentPanel componentPanel, NDFormPagesContainer container)
        {
            var problems = new List<Result>();
            foreach (var ndCode in componentPanel.Items.Select(i => i.Element).OfType<NDCodeDesign>())
            {
                // Problems from all code elements are pooled into one list, so a single warning
                // covers the whole panel.
                problems.AddRange(ValidateDefinitions(ndCode, container));
            }

            if (problems.Count <= 0)
                return true;

            return AskUserToContinue(problems, Window.GetWindow(container));
        }

        private static List<Result> ValidateDefinitions(NDCodeDesign ndCode, NDFormPagesContainer container)
        {
            var events = ndCode.Events.Cast<NDEventHandlerDesign>();
            var problems = new List<Result>();

            if (events.Count() > 0)
            {
                var codeHolders = ndCode.Codes.Cast<NDCodeHolderDesign>().ToArray();
                var targetElements = container.EnumerateElements();

                foreach (var current in events)
                {
                    //get targetObject from event object
                    var targetObjectName = NDCode_NewEventHandlerTargetObject.NameFromDescription(current.TargetObject);

                    // The target check is skipped when TargetObject equals the literal form entry.
                    // Otherwise the name parsed from the description must match the Name of some
                    // element in the container, or the event is reported by its own name.
                    if (current.TargetObject != "eForm [This form]" && !targetElements.Any(c => c.Name == targetObjectName))
                    {
                        problems.Add(new Result(ResultType.EmptyTarget, current.Name));
                    }

                    // An empty holder and a missing holder exclude each other, but either can be
                    // added next to a target problem, so one event may produce two Results. For an
                    // event Click1 pointing at an absent Holder2 the text is "Click1 -> Holder2".
                    if (string.IsNullOrEmpty(current.CodeHolder))
                    {
                        problems.Add(new Result(ResultType.EmptyCodeHolder, current.Name));
                    }
                    else if (!codeHolders.Any(c => c.Name == current.CodeHolder))
                    {
                        problems.Add(new Result(ResultType.MissingCodeHolder, current.Name + " -> " + current.CodeHolder));
                    }
                }
            }

            return problems;
        }

        private static bool AskUserToContinue(IEnumerable<Result> problems, Window owner)
        {
            var validator = new MultiValidator(Properties.Resources.MsgEventsProblems);
            // GroupBy keeps groups in the order their type first appears, so headings follow the
            // order problems were found, while items inside a group are sorted by Text.
            foreach (var problemGroup in problems.GroupBy(p => p.Problem))
            {
                validator.AddText(GetResultTypeText(problemGroup.Key));
                foreach (var p in problemGroup.OrderBy(p => p.Text))
                {
                    validator.AddSubError(p.Text);
                }
                validator.AddLine();
            }
            validator.AddText(Properties.Resources.MsgContinue);

            var result = validator.ShowAsWarning(owner, "Warning!", MessageBoxButton.YesNo);
            // Any reply other than Yes means the save should not continue.
            return result == MessageBoxResult.Yes;
        }


        private static string GetResultTypeText(ResultType result)
        {
            switch (result)
            {
                case ResultType.EmptyCodeHolder:
                    return "Empty [Code fragment]:";
                case ResultType.EmptyTarget:
                    return "Empty [Target object]:";
                case ResultType.MissingCodeHolder:
                    return "Target [Code fragment] is missing:";
                default:
                    // Every current ResultType has a case, so a new enum member needs a heading
                    // here or building the warning throws.
                    throw new ArgumentException($"Unexpected value: {result}!");
            }
        }

        #region Classes

        public class Result
        {
            public string Text { get; }

            public ResultType Problem { get; }

            public Result(ResultType result, string text)
            {
                Problem = result;
                Text = text;
            }
        }

        public enum ResultType
        {
            EmptyCodeHolder,
            EmptyTarget,
            MissingCodeHolder,
        }

        #endregion

    }
}
