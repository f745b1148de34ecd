using System;
using System.IO;
using System.Text;
using System.Windows;
using Calrerix.Studio.Core.Controls;
using Calrerix.Studio.Core.Project;

namespace Calrerix.Studio.Core
{
    public class MultiValidator
    {
        #region Fields

        private StringBuilder _errMsg;
        private bool _hasErrors;
        private string _baseMsg;

        #endregion


        #region Constructors

        public MultiValidator()
        {
            _baseMsg = Properties.Resources.ErrFormValidate;
            Clear();
        }

        public MultiValidator(string baseMessage)
        {
            _baseMsg = baseMessage;
            Clear();
        }

        #endregion


        #region Properties

        /// <summary>
        /// Содержит ошибки.
        /// </summary>
        public bool HasErrors
        {
            get { return _hasErrors; }
        }

        #endregion


        #region Public methods


        /// <summary>
        /// Сбрасывает все сообщения об ошибках.
        /// </summary>
        public void Clear()
        {
            _errMsg = new StringBuilder(_baseMsg);
            _errMsg.AppendLine();
            _hasErrors = false;
        }

        /// <summary>
        /// Добавляет сообщение об ошибке.
        /// </summary>
        /// <param name="errMsg"></param>
        public void AddError(string errMsg)
        {
            if (!string.IsNullOrWhiteSpace(errMsg))
            {
                _errMsg.AppendLine();
                _errMsg.Append("  - ");
                _errMsg.AppendLine(errMsg);
                _hasErrors = true;
            }
        }

        /// <summary>
        /// Добавляет сообщение об ошибке через формат.
        /// </summary>
        /// <param name="errMsgFormat"></param>
        public void AddError(string errMsgFormat, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(errMsgFormat))
            {
                _errMsg.AppendLine();
                _errMsg.Append("  - ");
                _errMsg.AppendFormat(errMsgFormat, args);
                _hasErrors = true;
            }
        }

        /// <summary>
        /// Добавляет сообщение о подошибке.
        /// </summary>
        /// <param name="errMsg"></param>
        public void AddSubError(string errMsg)
        {
            if (!string.IsNullOrWhiteSpace(errMsg))
            {
                _errMsg.AppendLine();
                _errMsg.Append("    - ");
                _errMsg.Append(errMsg);
                _hasErrors = true;
            }
        }

        /// <summary>
        /// Добавляет произвольный текст, не являющийся сообщением об ошибке.
        /// </summary>
        /// <param name="message"></param>
        public void AddText(string message, params object[] args)
        {
            if (!string.IsNullOrWhiteSpace(message))
            {
                _errMsg.AppendLine();
                _errMsg.AppendFormat(message, args);
            }
        }

        /// <summary>
        /// Добавляет пустую строку.
        /// </summary>
        public void AddLine()
        {
            _errMsg.AppendLine();
        }

        /// <summary>
        /// Проверяет имя файла.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="valueName">Имя проверяемого значения.</param>
        public void CheckFileName(string value, string valueName)
        {
            var invalidNames = Path.GetInvalidFileNameChars();
            if (!InvalidItemNames.Validate(value, invalidNames))
            {
                AddError(InvalidItemNames.BuildMessage(Properties.Resources.ErrBadItemName, invalidNames));
            }
        }

        /// <summary>
        /// Проверяет имя папки.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="valueName">Имя проверяемого значения.</param>
        public void CheckFolderName(string value, string valueName)
        {
            var invalidNames = Path.GetInvalidPathChars();
            if (!InvalidItemNames.Validate(value, invalidNames))
            {
                AddError(InvalidItemNames.BuildMessage(Properties.Resources.ErrBadItemName, invalidNames));
            }
        }

        /// <summary>
        /// Проверяет является ли пустым значением.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="valueName">Имя проверяемого значения.</param>
        public bool CheckIsEmpty(string value, string valueName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                AddError(Properties.Resources.ErrValueEmpty, valueName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет является ли null значением.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="valueName">Имя проверяемого значения.</param>
        public bool CheckIsNull(object value, string valueName)
        {
            if (value == null)
            {
                AddError(Properties.Resources.ErrValueNull, valueName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет является ли null значением.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="errMsgFormat">Сообщение об ошибке в формате.</param>
        public bool CheckIsNull(object value, string errMsgFormat, params object[] args)
        {
            if (value == null)
            {
                AddError(errMsgFormat, args);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет является ли значение числовым и попадает ли в интервал.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="minValue">Минимальное значение.</param>
        /// <param name="maxValue">Максимальное значение.</param>
        /// <param name="valueName">Имя проверяемого значения.</param>
        public bool CheckInterval(int value, int minValue, int maxValue, string valueName)
        {
            if (value < minValue || value > maxValue)
            {
                AddError(Properties.Resources.ErrValueInterval, valueName, minValue, maxValue);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет является ли значение числовым и попадает ли в интервал.
        /// </summary>
        /// <param name="numericBox">Поле со значением.</param>
        /// <param name="valueName">Имя проверяемого значения.</param>
        public bool CheckInterval(NumericTextBox numericBox, string valueName)
        {
            return CheckInterval(numericBox.Value, numericBox.MinValue, numericBox.MaxValue, valueName);
        }

        /// <summary>
        /// Проверяет имя на валидность для присвоения элементу
        /// </summary>
        /// <param name="name">Проверяемое имя.</param>
        /// <param name="valueName">Имя проверяемого значения.</param>
        public bool CheckIsValidName(string name, string valueName)
        {
            try
            {
                FrameworkElement el = new FrameworkElement();
                el.Name = name;
            }
            catch (Exception ex)
            {
                AddError("Invalid {0} value:\r\n", valueName);
                AddSubError(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Показывает сообщения об ошибках.
        /// </summary>
        /// <param name="owner">Родительский контрол, для MessageBox.</param>
        public void ShowErrors(Window owner)
        {
            MessageBox.Show(owner, _errMsg.ToString(), Properties.Resources.CtnFormValidate, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        public void ShowErrors(Window owner, string caption)
        {
            MessageBox.Show(owner, _errMsg.ToString(), caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public MessageBoxResult ShowAsWarning(Window owner, string caption, MessageBoxButton buttons)
        {
            return MessageBox.Show(owner, _errMsg.ToString(), caption, buttons, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Выводит текст ошибки.
        /// </summary>
        public override string ToString()
        {
            return _errMsg.ToString();
        }

        /// <summary>
        /// Build an "is empty" error message
        /// </summary>
        /// <param name="valueName">Value name.</param>
        /// <returns></returns>
        public static string FormatIsEmpty(string valueName)
        {
            return string.Format(Core.Properties.Resources.ErrValueEmpty, valueName);
        }

        #endregion
    }
}
