using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// Window that hosts one of the code dialogs (code holder editor, event handler, service reference)
    /// with OK and Cancel. OK asks the dialog to validate and closes with result true only when it passes;
    /// closing otherwise with modified content asks first. The result can be read after the window
    /// closes, also when it was shown modeless (the code holder editor is).
    /// </summary>
    public partial class NDCodeCommonWindow : Window
    {
        private readonly IUINDCodeDialogs _dialog;
        private bool? _dialogResult;
        private bool _isModal;
        private bool _closing;

        public NDCodeCommonWindow(UserControl editor)
            : this(editor, null)
        {
        }

        /// <param name="editor">The dialog content; it implements IUINDCodeDialogs.</param>
        /// <param name="okButtonText">Caption of the OK button ("Generate" ...).</param>
        public NDCodeCommonWindow(UserControl editor, string okButtonText)
        {
            InitializeComponent();

            Editor = editor;
            _dialog = (IUINDCodeDialogs)editor;
            editorHost.Content = editor;

            if (okButtonText != null)
                btnOk.Content = okButtonText;
            // a dialog names its cancel button in its Tag ("Close")
            if (editor.Tag is string)
                btnCancel.Content = editor.Tag;
            Title = string.IsNullOrEmpty(editor.Uid) ? "Code" : editor.Uid;

            if (_dialog.ShowMaximized)
                WindowState = WindowState.Maximized;
            ResizeMode = _dialog.AllowMaximize || _dialog.ShowMaximized ? ResizeMode.CanResize : ResizeMode.CanResizeWithGrip;

            // size to the content at first, within the screen; resizable from then on
            MaxWidth = SystemParameters.WorkArea.Width * 0.9;
            MaxHeight = SystemParameters.WorkArea.Height * 0.9;
            ContentRendered += NDCodeCommonWindow_ContentRendered;
            StateChanged += NDCodeCommonWindow_StateChanged;
            Activated += NDCodeCommonWindow_Activated;
        }

        /// <summary>
        /// The hosted dialog.
        /// </summary>
        public UserControl Editor { get; private set; }

        /// <summary>
        /// true when closed with OK; false (or null while open) otherwise.
        /// </summary>
        public new bool? DialogResult
        {
            get { return _dialogResult; }
        }

        public new bool? ShowDialog()
        {
            _isModal = true;
            base.ShowDialog();
            return _dialogResult;
        }

        /// <summary>
        /// Closes the window with the given result.
        /// </summary>
        public void Close(bool? dialogResult)
        {
            if (_closing)
                return;

            _dialogResult = dialogResult;
            if (_isModal)
                base.DialogResult = dialogResult;
            else
                Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (e.Cancel)
                return;

            if (_dialogResult != true && _dialog.IsModified)
            {
                if (MessageBox.Show(this, "Discard the changes?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    _dialogResult = null;
                    return;
                }
            }
            if (_dialogResult == null)
                _dialogResult = false;
            _closing = true;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            string err;
            if (!_dialog.Validate(out err))
            {
                MessageBox.Show(this, err, Title, MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            Close(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void NDCodeCommonWindow_ContentRendered(object sender, EventArgs e)
        {
            ContentRendered -= NDCodeCommonWindow_ContentRendered;
            SizeToContent = SizeToContent.Manual;
            MaxWidth = double.PositiveInfinity;
            MaxHeight = double.PositiveInfinity;
        }

        private void NDCodeCommonWindow_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized && !_dialog.AllowMaximize && !_dialog.ShowMaximized)
                WindowState = WindowState.Normal;
        }

        private void NDCodeCommonWindow_Activated(object sender, EventArgs e)
        {
            _dialog.OnWindowActivated();
        }
    }
}
