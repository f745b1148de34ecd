/*
 * Dialog that asks for a line number between 1 and MaxLine and exposes the choice through Line.
 * The window is its own DataContext, so its XAML binds to these properties directly. Each change
 * of MaxLine rebuilds the validation rule on the line text box's binding. Closing with OK pushes
 * the pending input through the binding group, and the close is refused while any element under
 * Body reports a validation error.
 */
using Calrerix.Studio.Core.CodeEditor.Validation;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TextBox = System.Windows.Controls.TextBox;

namespace Calrerix.Studio.Core.CodeEditor
{
    public partial class GotoWindow
    {
        public static readonly DependencyProperty LineProperty =
            DependencyProperty.Register("Line", typeof(int), typeof(GotoWindow), new PropertyMetadata(0));

        public int Line
        {
            get { return (int)GetValue(LineProperty); }
            set { SetValue(LineProperty, value); }
        }

        public static readonly DependencyProperty MaxLineProperty =
            DependencyProperty.Register("MaxLine", typeof(int), typeof(GotoWindow), new PropertyMetadata(0, OnMaxLinePropertyChanged));

        public int MaxLine
        {
            get { return (int)GetValue(MaxLineProperty); }
            set { SetValue(MaxLineProperty, value); }
        }

        private static void OnMaxLinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GotoWindow)d).SetLineValidatorMax((int)e.NewValue);
        }

        /// <summary>
        /// Replaces any rules on the Text binding with a 1..max integer rule. If the text box has
        /// no binding, nothing changes.
        /// </summary>
        private void SetLineValidatorMax(int max)
        {
            var binding = BindingOperations.GetBinding(txtLine, TextBox.TextProperty);

            if (binding != null)
            {
                binding.ValidationRules.Clear();
                binding.ValidationRules.Add(new Int32ValidationRule(1, max, "Value must be an integer number in the range [{0}..{1}]!"));
            }
        }

        #region CTOR

        public GotoWindow()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public GotoWindow(int currentLine, int maxLine)
            : this()
        {
            Line = currentLine;
            // Set after InitializeComponent, so the binding exists when the MaxLine callback runs.
            // A maxLine of 0 equals the default and raises no callback, so no rule is added in
            // that case.
            MaxLine = maxLine;
        }

        #endregion

        #region EVENTS

        protected override void OnClosing(CancelEventArgs e)
        {
            // Pushes pending text into Line before validating. The close is then cancelled while
            // an error remains.
            validationBindingGroup.UpdateSources();
            e.Cancel = !ValidateData(this.Body);
            base.OnClosing(e);
        }

        private bool ValidateData(DependencyObject obj)
        {
            // Closing without OK always passes. With OK, the element and, recursively, every
            // logical child must be free of validation errors.
            return this.DialogResult != true
                   || !System.Windows.Controls.Validation.GetHasError(obj) &&
                   LogicalTreeHelper.GetChildren(obj).OfType<DependencyObject>().All(ValidateData);
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        #endregion
    }
}
