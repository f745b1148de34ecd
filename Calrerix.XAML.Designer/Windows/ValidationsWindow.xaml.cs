/*
 * Dialog that edits a regular-expression validation role in one of four modes chosen by radio
 * buttons: text, number, predefined pattern or custom pattern. Its own role instance is the
 * DataContext. Each change handler rebuilds the pattern box through RegExpBuilder from that role's
 * properties, so the generated pattern follows whatever the bound controls have written there.
 * Predefined mode changes the pattern only when Set is pressed. On OK the pattern must be
 * non-empty and parse as a .NET regular expression; only then are the pattern, error message and
 * mode flags written into the role that ValidationRole returns.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Calrerix.Studio.Core;
using Calrerix.XAML.Designer.Expressions;
using Calrerix.XAML.Designer.Validations;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Interaction logic for ValidationsWindow.xaml
    /// </summary>
    public partial class ValidationsWindow : Window
    {
        /// <summary>
        /// Created in the constructor and filled from the caller's role through CopyFrom. It is the
        /// object the builders read and the one returned by ValidationRole.
        /// </summary>
        private DesignRegularExpressionRole _role;

        /// <summary>
        /// <see cref="ValidationsWindow"/>.
        /// </summary>
        public ValidationsWindow()
        {
            this.InitializeComponent();
            _role = new DesignRegularExpressionRole();
            // Number sign choices: null stands for any sign, true for positive, false for
            // negative.
            this.cmbNumValue.Items.Add(new ValueType() { Name = "Any", Value = null });
            this.cmbNumValue.Items.Add(new ValueType() { Name = "Positive", Value = true });
            this.cmbNumValue.Items.Add(new ValueType() { Name = "Negative", Value = false });
        }

        /// <summary>
        /// <see cref="ValidationsWindow"/>.
        /// </summary>
        /// <param name="role">Описание роли регулярного выражения для выбранной сущности.</param>
        public ValidationsWindow(DesignRegularExpressionRole role)
            : this()
        {
            // Runs after this(), so _role already exists when CopyFrom is called.
            _role.CopyFrom(role);
        }

        /// <summary>
        /// Возвращает или задает регулярное выражение.
        /// </summary>
        public string RegExpPattern
        {
            get { return this.txtRegExp.Text; }
            set
            {
                this.txtRegExp.Text = value;
                // Setting a pattern also switches the dialog to custom mode.
                this.radRegExp.IsChecked = true;
            }
        }

        /// <summary>
        /// Возвращает сформированное описание роли регулярного выражения.
        /// </summary>
        public DesignRegularExpressionRole ValidationRole
        {
            get { return _role; }
        }

        // распознать и активировать флаги разрешённых символов
        private void CheckAllowedCharacters(bool check)
        {
            // All five boxes get the same state. The rebuild below reads the role's CanText flags,
            // not the boxes, so it relies on those flags following the boxes.
            chkLower.IsChecked = check;
            chkUpper.IsChecked = check;
            chkDigits.IsChecked = check;
            chkWhite.IsChecked = check;
            chkOther.IsChecked = check;

            this.PrepareRegExpText();
        }

        // управление активностью контролов
        private void EnableTextControls(bool enable)
        {
            // The not-blank box depends only on predefined mode, not on enable: it is disabled and
            // cleared whenever the predefined radio is checked.
            chkNotBlank.IsEnabled = radDef.IsChecked != true;
            if (!chkNotBlank.IsEnabled)
            {
                chkNotBlank.IsChecked = false;
            }
            grpTxtLen.IsEnabled = enable;
            grpTxtChars.IsEnabled = enable;

            // ограничения
            txtMax.IsEnabled = enable && !_role.IsTextUnlimited;
        }
        private void EnableNumericControls(bool enable)
        {
            grpNumDigs.IsEnabled = enable;
            grpNumDecs.IsEnabled = enable;

            // ограничения
            numMax.IsEnabled = enable && !_role.IsNumDigitsUnlimited;
            numDecMax.IsEnabled = enable && !_role.IsNumDecsUnlimited;
        }

        // формирование регулярного выражения
        private void PrepareRegularExpression()
        {
            // Text and checkbox events can fire while InitializeComponent is still setting initial
            // values, so nothing is rebuilt until the window is initialized. Predefined mode has
            // no branch here, so a chosen predefined pattern survives these change events.
            if (this.IsInitialized)
            {
                // текст
                if (radText.IsChecked == true)
                {
                    this.PrepareRegExpText();
                }
                // номер
                else if (radNum.IsChecked == true)
                {
                    this.PrepareRegExpNumeric();
                }
                // по шаблону
                else if (radRegExp.IsChecked == true)
                {
                    this.PrepareRegExpCustom();
                }
            }
        }
        private void PrepareRegExpText()
        {
            this.txtRegExp.Text = RegExpBuilder.BuildText(_role.CannotBeBlank, _role.MinTextLength, _role.MaxTextLength,
                                                            _role.IsTextUnlimited, _role.CanTextLower, _role.CanTextUpper,
                                                            _role.CanTextDigits, _role.CanTextWhitespace, _role.CanTextOther);
        }
        private void PrepareRegExpNumeric()
        {
            this.txtRegExp.Text = RegExpBuilder.BuildNumber(_role.CannotBeBlank,
                                                            _role.NumberValueType,
                                                            _role.MinNumberDigits,
                                                            _role.MaxNumberDigits,
                                                            _role.IsNumDigitsUnlimited,
                                                            _role.MinNumberDecimals,
                                                            _role.MaxNumberDecimals,
                                                            _role.IsNumDecsUnlimited,
                                                            _role.NumberDecimalDelimiter);
        }
        private void SetPredefinedExpression()
        {
            // With no predefined entry chosen, Set changes nothing.
            if (cmbDefined.SelectedValue != null)
            {
                this.txtRegExp.Text = (string)cmbDefined.SelectedValue;

                this.radDef.IsChecked = true;
            }
        }
        private void PrepareRegExpCustom()
        {
            // Custom mode starts from the builder's blank pattern for the current not-blank state,
            // to be edited by hand.
            this.txtRegExp.Text = RegExpBuilder.BuildBlank(this.chkNotBlank.IsChecked.Value);
        }

        // проверка
        private bool? ValidateData()
        {
            MultiValidator validator = new MultiValidator();

            // регулярное выражение
            validator.CheckIsEmpty(txtRegExp.Text, "Regular Expression Pattern");

            // Matching against an empty string only forces the pattern to be parsed. An invalid
            // pattern such as "(" throws ArgumentException, and its message is collected as an
            // error.
            try
            {
                // динамическая проверка
                Regex.Match("", txtRegExp.Text);
            }
            catch (Exception ex)
            {
                validator.AddError(ex.Message);
            }

            // завершено
            if (validator.HasErrors)
            {
                validator.ShowErrors(this, Properties.Resources.ErrInvalidRegExp);
                // Returns null, not false: DialogResult is still null, so assigning it in
                // btnOK_Click leaves the dialog open for correction.
                return null;
            }

            return true;
        }

        // actions
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only a valid pattern updates the role; on failure the role keeps its earlier values.
            bool? valid = this.ValidateData();
            if (valid == true)
            {
                _role.Pattern = this.txtRegExp.Text;
                _role.ValidationError = this.txtErrMsg.Text;
                _role.IsText = radText.IsChecked == true;
                _role.IsNumeric = radNum.IsChecked == true;
                _role.IsPredefined = radDef.IsChecked == true;
                _role.IsCustom = radRegExp.IsChecked == true;
            }
            this.DialogResult = valid;
        }
        private void btnAll_Click(object sender, RoutedEventArgs e)
        {
            CheckAllowedCharacters(true);
        }
        private void btnNone_Click(object sender, RoutedEventArgs e)
        {
            CheckAllowedCharacters(false);
        }
        private void btnSet_Click(object sender, RoutedEventArgs e)
        {
            this.SetPredefinedExpression();
        }
        private void radText_Checked(object sender, RoutedEventArgs e)
        {
            this.EnableNumericControls(false);
            this.EnableTextControls(true);

            // Switching to text mode regenerates the pattern, discarding whatever was typed in the
            // box.
            this.PrepareRegExpText();
        }
        private void radNum_Checked(object sender, RoutedEventArgs e)
        {
            this.EnableTextControls(false);
            this.EnableNumericControls(true);

            // The same applies to number mode, using the numeric builder.
            this.PrepareRegExpNumeric();
        }
        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Shared by the remaining radios: both groups are disabled, and only the custom radio
            // rebuilds. Predefined mode keeps the current text until Set is pressed.
            this.EnableTextControls(false);
            this.EnableNumericControls(false);

            // по шаблону
            if (sender == this.radRegExp)
            {
                this.PrepareRegExpCustom();
            }
        }
        private void chkTxtUnlim_Click(object sender, RoutedEventArgs e)
        {
            // The max field follows the box directly, while the rebuild reads IsTextUnlimited from
            // the role.
            txtMax.IsEnabled = !chkTxtUnlim.IsChecked.Value;

            this.PrepareRegExpText();
        }
        private void chkNumUnlim_Click(object sender, RoutedEventArgs e)
        {
            numMax.IsEnabled = !chkNumUnlim.IsChecked.Value;

            this.PrepareRegExpNumeric();
        }
        private void chkNumDecUnlim_Click(object sender, RoutedEventArgs e)
        {
            numDecMax.IsEnabled = !chkNumDecUnlim.IsChecked.Value;

            this.PrepareRegExpNumeric();
        }
        private void textControl_Changed(object sender, TextChangedEventArgs e)
        {
            // Shared by text inputs; PrepareRegularExpression picks the builder for the active
            // mode.
            this.PrepareRegularExpression();
        }
        private void checkBox_Changed(object sender, RoutedEventArgs e)
        {
            this.PrepareRegularExpression();
        }
        private void cmbNumValue_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.PrepareRegExpNumeric();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set before the radios are checked, so controls bound to the role already show its
            // values when the checked handlers rebuild.
            this.DataContext = _role;
            // the kind first: checking it builds an expression, which the stored pattern then replaces
            radText.IsChecked = _role.IsText;
            radNum.IsChecked = _role.IsNumeric;
            radDef.IsChecked = _role.IsPredefined;
            radRegExp.IsChecked = _role.IsCustom;
            this.txtRegExp.Text = _role.Pattern;
            // The error message is loaded last; the rebuilds triggered above never touch it.
            this.txtErrMsg.Text = _role.ValidationError;
        }

        #region internal class

        /// <summary>
        /// Описатель типа (отрицательные/положительные/любые) числовой переменной.
        /// </summary>
        public class ValueType
        {
            /// <summary>
            /// Возвращает или задает имя типа значения.
            /// </summary>
            public string Name
            {
                get; set;
            }

            /// <summary>
            /// Возвращает или задает признак числового (положительный/отрицательный) типа значения.
            /// </summary>
            public bool? Value
            {
                get; set;
            }
        }
        #endregion
    }
}
