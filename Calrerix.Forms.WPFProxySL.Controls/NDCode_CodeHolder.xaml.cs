/*
 * A WPF user control that edits the C# source of one code holder owned by a parent code design,
 * and that a common dialog window hosts through the dialog interface. The constructor loads the
 * holder's name and code into the name box and the editor, or loads a framework-specific default
 * template when there is no holder. GatherReferencedCodes collects the other holders' sources into
 * _referencedCodes, plus a generated ThisForm class for WPF. Those sources feed IntelliSense
 * through GetSyntaxTrees, and they feed the test build, which sends them with the edited text to
 * the form server and lists the returned errors. A static download of runtime libraries, guarded
 * by a shared flag and lock, registers metadata references with the code model.
 */
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Calrerix.Controls.Design;
using Calrerix.Forms.Render.FormServer;
using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.CodeEditor;
using Calrerix.Studio.Core.CodeEditor.IntelliSense;
using Calrerix.Studio.Core.Controls;
using Calrerix.Studio.Core.Code;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Calrerix.Studio.Core.Configuration;

namespace Calrerix.Forms.Silverlight.Controls
{
	/// <summary>
	/// Visual designer of NDCodeHolder.
	/// </summary>
	public partial class NDCode_CodeHolderEditor : UserControl, IUINDCodeDialogs, ISyntaxTreesProvider
	{
		#region Fields

		/// <summary>
		/// The owning code design. Its Codes collection supplies the other holders for references
		/// and for the uniqueness check, and its CodeFramework selects WPF or Silverlight
		/// behaviour.
		/// </summary>
		NDCodeDesign _parentNDCode;
		/// <summary>
		/// The holder being edited. It is skipped when references are gathered and when names are
		/// checked, so the holder never collides with itself.
		/// </summary>
		NDCodeHolderDesign _codeHolder;
		/// <summary>
		/// Filled by GatherReferencedCodes with the ThisForm source (WPF only) and the other
		/// holders' sources. It is null until then, or when there is no parent.
		/// </summary>
		SourceCodeInfo[] _referencedCodes;
		/// <summary>
		/// The framework label sent with compile requests: "WPF" for WPF and "Silverlight" for any
		/// other framework value.
		/// </summary>
		string _targetFramework;
		/// <summary>
		/// True only when the first constructor receives a null holder. The isService constructor
		/// always passes a new holder, so it leaves this false, and FireRequestSave clears it after
		/// a successful save.
		/// </summary>
		bool _isNew;

		#endregion Fields

		#region Properties

		public bool IsNew
		{
			get
			{
				return _isNew;
			}
		}

		public NDCodeHolderDesign CodeHolder
		{
			get
			{
				return _codeHolder;
			}
			set
			{
				_codeHolder = value;
			}
		}

		/// <summary>
		/// Reads the live text box, so it reflects unsaved renames. It is also the file name given
		/// to the edited source in builds and in OnWindowActivated.
		/// </summary>
		public string CodeHolderName
		{
			get
			{
				return tbCodeHolderName.Text;
			}
		}

		#endregion Properties

		#region Construction and Destruction

		public NDCode_CodeHolderEditor(NDCodeDesign parent, NDCodeHolderDesign codeHolder)
		{
			InitializeComponent();
			_parentNDCode = parent;
			_targetFramework = (parent.CodeFramework == ECodeFramework.WPF) ? "WPF" : "Silverlight";
			_codeHolder = codeHolder;

			// Passes this instance to the editor as its ISyntaxTreesProvider, so the editor can
			// ask GetSyntaxTrees for the referenced sources.
			theEditor.RegisterCodeProvider(this);

			if(codeHolder != null)
			{
				tbCodeHolderName.Text = codeHolder.Name;
				theEditor.Text = codeHolder.Code;
				if(codeHolder.IsService)
				{ this.Uid = "Service Reference"; }
			}
			else
			{
				if(parent.CodeFramework == ECodeFramework.WPF)
					theEditor.Text = Calrerix.Forms.Silverlight.Controls.NDCode.CodeRes.DefaultEditorCode_wpf;
				else
					theEditor.Text = Calrerix.Forms.Silverlight.Controls.NDCode.CodeRes.DefaultEditorCode;
				_isNew = true;
			}

			this.Tag = "Close";	// must be
			// Reset after the text is loaded, so IsModified reports only edits made after opening.
			theEditor.IsModified = false;

			// Subscribed only after the initial name is assigned, so loading the holder's name
			// does not mark the editor modified.
			tbCodeHolderName.TextChanged += tbCodeHolderName_TextChanged;
		}

		/// <summary>
		/// Because a non-null holder is always passed, the holder's own default Name and Code are
		/// loaded instead of the template.
		/// </summary>
		public NDCode_CodeHolderEditor(NDCodeDesign parent, bool isService)
			:this(parent, new NDCodeHolderDesign(){ IsService = isService })
		{
		}

		#endregion Construction and Destruction

		#region Methods

		/// <summary>
		/// Insert the specified code to the class of the code holder.
		/// </summary>
		public void AddMethod(string code)
		{
			// CSharpCodeCreator inserts the method into a copy of the editor text and returns a
			// range, which is then selected and scrolled into view.
			StringBuilder src = new StringBuilder(theEditor.Text);
			Range range = CSharpCodeCreator.AddMethodToClass(src, ref code, true);

			theEditor.Text = src.ToString();
			theEditor.Select(range.Start, range.End);
			theEditor.CaretOffset = range.Start + range.End;
			theEditor.ScrollToLine(theEditor.TextArea.Caret.Line);
		}

		public string GetCode()
		{
			return theEditor.Text;
		}

		public void GotoLine(int line, int column)
		{
			// The focus call is queued at Loaded priority instead of being made directly, so it
			// runs after higher-priority dispatcher work that is already pending.
			theEditor.GotoLine(line, column);
			// SetFocus seems to be neccesary
			Dispatcher.BeginInvoke(new Action(() => theEditor.Focus()), System.Windows.Threading.DispatcherPriority.Loaded);
		}

		void CloseWindow(bool? dialogResult)
		{
			// Closes only when the control is hosted in an NDCodeCommonWindow. Otherwise nothing
			// happens.
			var win = Window.GetWindow(this) as NDCodeCommonWindow;
			if(win != null)
				win.Close(dialogResult);
		}

		SourceCodeInfo CreateThisFormCode()
		{
			// Builds ThisForm.cs from the WPF ThisForm template, adding one field per element of
			// the form's pages container in name order, so holder code can refer to form controls.
			// The fields are static when the template class is static.
			var visualRoot = VisualTreeWalker.FindParent<NDFormPagesContainer>(_parentNDCode.VirtualParent);
			var src = new
				CSharpCodeModel(NDCode.CodeRes.ThisForm_wpf, _parentNDCode.CodeFramework);
			var cls = src.FindClass("ThisForm", "Calrerix.Forms.Render.Interfaces");
			var isStaticClass = src.IsStatic(cls);
			var serializedFields = new List<FieldDeclarationSyntax>();
			FieldDeclarationSyntax field;

			foreach (var ctrl in visualRoot.EnumerateElements().OrderBy(c => c.Name))
			{
				// Designer components get no field.
				if(ctrl is IDesignerComponent)
					continue;

				var cd = ctrl as IDesignCustomControl;
				if(cd != null)
				{
					// A custom control that supplies a serialized object gets a field typed as
					// that object's runtime type, under the control's name. Otherwise the field is
					// created from the control itself.
					var serializedObject = cd.CreateSerializedObject();
					if(serializedObject == null)
						field = src.CreateField(true, isStaticClass, false, ctrl, true);
					else
						field =src.CreateField(true, isStaticClass, false, serializedObject.GetType(), ctrl.Name, true);
				}
				else
					field =src.CreateField(true, isStaticClass, false, ctrl, true);

				serializedFields.Add(field);
			}

			// The member region is added only when at least one field was produced.
			if(serializedFields.Count > 0)
			{
				var fields = serializedFields.ToArray();
				src.AddMembersToClass("ThisForm", "Calrerix.Forms.Render.Interfaces", "Form Controls Fields", fields);
			}

			return new SourceCodeInfo(){ Code = src.GetCode(false), FileName = "ThisForm.cs" };
		}

		SourceCodeInfo[] GatherReferencedCodes()
		{
			// Rebuilds _referencedCodes on every call, with ThisForm first for WPF. The runtime
			// download is also attempted on every call, even without a parent.
			if(_parentNDCode != null)
			{
				var codes = new List<SourceCodeInfo>();
				if(_parentNDCode.CodeFramework == ECodeFramework.WPF)
					codes.Add(CreateThisFormCode());
				foreach(NDCodeHolderDesign code in _parentNDCode.Codes)
				{
					if(code == _codeHolder)
						continue;
					// Holder sources use the bare holder name as their file name, and
					// CompareNameToFileName matches error file names after an optional ".cs"
					// suffix is removed.
					codes.Add(new SourceCodeInfo(){ Code = code.Code, FileName = code.Name });
				}

				_referencedCodes = codes.ToArray();
			}
			else
				_referencedCodes = null;

			DownloadRuntimeFromServer();
			return _referencedCodes;
		}

		private static void DownloadRuntimeFromServer()
		{
			// The flag is tested outside and inside the lock, but it is set only inside the
			// continuation once every library has arrived. A call made while a download is still
			// running, or after one has failed, therefore starts a new request.
			if(!_isRuntimeDownloaded)
			{
				lock(_isRuntimeDownloadedLock){
					if(!_isRuntimeDownloaded)
					{
						var server = FormServerServices.CreateDesignService();

						try
						{
							_csc = new CancellationTokenSource();
							// The continuation fetches the library names and then downloads each
							// library in parallel. Each stream that arrives is copied into a byte
							// array and registered as a metadata reference under its name.
							server.GetRuntimeLibraryNamesAsync(_csc.Token).ContinueWith(t => {
								if(t.IsCanceled || t.IsFaulted)
									throw new Exception("Failed to obtain runtime libraries list!", (Exception)t.Exception ?? new TimeoutException());
								var tasks = new Task[t.Result.Length];
								for(int i=0; i<t.Result.Length; i++)
								{
									var name = t.Result[i];

									tasks[i] = server
										.DownloadRuntimeLibraryAsync(name, default(CancellationToken))
										.ContinueWith(t2 => {
											if(!t2.IsCanceled && !t2.IsFaulted)
											{
												using(var ms = new MemoryStream())
												{
													t2.Result.CopyTo(ms);
													CSharpCodeModel
														.AddMetadataReference(ms.ToArray(), name);
												}
											}
										});
								}

								// Wait for all tasks to finish, then update status
								Task.WaitAll(tasks, _csc.Token);
								// If any single download was canceled or faulted, the collected
								// errors are thrown as an AggregateException and the flag stays
								// false, so the next call downloads every library again.
								if(tasks.Any(t3 => t3.IsCanceled || t3.IsFaulted))
									throw new AggregateException(tasks
										.Where(t4 => t4.Exception != null).Select(t4 => t4.Exception));
								_isRuntimeDownloaded = true;
							});
						}
						catch(ActionNotSupportedException)
						{
						}
					}
				}
			}
		}

		void GenerateServiceReference()
		{
			// Shows the add-service-reference dialog modally, owned by this window. On OK, the
			// generated code replaces a zero-length selection at the end of the text, which
			// appends it.
			var content = new NDCode_AddSvcReference(_parentNDCode, false);
			var win = new NDCodeCommonWindow(content, "Generate")
			{
				Owner = Window.GetWindow(this)
			};
			var dret = win.ShowDialog();
			if(dret == true)
			{
				var pos = theEditor.Document.TextLength;
				theEditor.Select(pos, 0);
				theEditor.SelectedText = content.GeneratedCode;
				theEditor.Focus();
			}
		}

		void GenerateControlsFields()
		{
			// Parses the current editor text and finds the class under the caret. It warns and
			// stops when there is none, and also stops when that class has no opening brace,
			// because a line cannot be placed after a block start that is missing.
			var container = this._parentNDCode.TryGetPagesContainer();
			if(container != null)
			{
				var model = new
					CSharpCodeModel(GetCode(), this._parentNDCode.CodeFramework);
				var cls = model.GetClassAtPosition(theEditor.CaretOffset);
				if(cls == null)
				{
					MessageBox.Show(Window.GetWindow(this),
						Calrerix.Forms.Silverlight.Controls.Properties.Resources.ErrNoClassUnderCursor,
						"", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}
				else if(cls.OpenBraceToken.IsMissing)
				{
					var frm = Window.GetWindow(this);
					var errs = string.Format(Calrerix.Forms.Silverlight.Controls.Properties.Resources.ErrClassNoBlock, cls.Identifier.ValueText);
					MessageBox.Show(frm,
						errs,
						"", MessageBoxButton.OK, MessageBoxImage.Stop);
					return;
				}

				model.AppendLineAfterBlockStart(cls, true);

				foreach(var ctrl in container.EnumerateElements())
				{
				}
			}
		}

		/// <summary>
		/// Determines if the specified name for an item is unique.
		/// </summary>
		/// <param name="name">The item's name.</param>
		bool IsNameUnique(string name, System.Collections.IEnumerable items)
		{
			// The foreach casts each item to NDCodeHolderDesign, skips null entries and the edited
			// holder, and compares names with case-sensitive ==. For example, "Utils" clashes with
			// an existing "Utils", but "utils" does not.
			foreach(NDCodeHolderDesign item in items)
			{
				if(item != null && item != _codeHolder && item.Name == name)
					return false;
			}
			return true;
		}

		void FireRequestSave()
		{
			// With no RequestSave subscriber, the method only refocuses the editor. A failed
			// validation shows the message and leaves the modified and new flags untouched.
			if(RequestSave != null)
			{
				string err;
				if(!Validate(out err))
					MessageBox.Show(Window.GetWindow(this), err, "", MessageBoxButton.OK, MessageBoxImage.Stop);
				else
				{
					RequestSave(this, null);
					// Both flags are cleared after the handlers return, whatever those handlers
					// did.
					theEditor.IsModified = false;
					_isNew = false;											// not new anymore
				}
			}
			theEditor.Focus();
		}

		/// <summary>
		/// Try to build the code.
		/// </summary>
		async void TestBuildCode()
		{
			// Do not execute code directly from the textEditor.Text (for the sake of stability):
			var code = GetCode();
			var parentWindow = Window.GetWindow(this.Parent);

			try
			{
				parentWindow.Cursor = Cursors.Wait;
				listErrs.ItemsSource = null;
				// Invoking an empty delegate at Render priority flushes pending rendering, so the
				// cleared list and the wait cursor appear before the compile starts.
				listErrs.Dispatcher.Invoke(new Action(delegate { }), System.Windows.Threading.DispatcherPriority.Render);

				// The edited code takes the last slot. For example, with three referenced sources
				// the array has four slots: CopyTo fills slots 0 to 2 and the edited code sits in
				// slot 3. If references were never gathered, only the edited code is sent.
				var references = new SourceCodeInfo[1 + (_referencedCodes?.Length ?? 0)];
				references[references.Length - 1] = new SourceCodeInfo(){ Code = code, FileName = CodeHolderName };
				if(_referencedCodes != null)
					_referencedCodes.CopyTo(references, 0);
				var previewSymbols = GetCurrentViewPreprocSymbols();

				listErrs.ItemsSource = await FormServerServices.CompileCodeAsync(references, previewSymbols, _targetFramework, CancellationToken.None);
			}
			catch(Exception ae)
			{
				// Any exception, including one from the server call, appears as a single NDC001
				// entry with no line, so activating it does nothing.
				List<CompileErrorInfo> errs = new List<CompileErrorInfo>
				{
					new CompileErrorInfo(){ ErrorNumber = "NDC001", ErrorText = StrHelper.BuildErrorMessage(ae) }
				};
				listErrs.ItemsSource = errs;
			}
			finally
			{
				// The error panel always opens and the cursor is always restored, whether or not
				// compilation succeeded.
				btnErrs.IsChecked = true;
				parentWindow.Cursor = null;
			}
		}

		string[] GetCurrentViewPreprocSymbols()
		{
			var container = VisualTreeWalker.FindFormContainer(_parentNDCode.VirtualParent);
			// For example, a current view named "Mobile" yields "VIEW_MOBILE", and a missing
			// container or a null view name yields "VIEW_BASE".
			return new string[]{ $"VIEW_{(container?.CurrentFormViewName ?? "BASE").ToUpper()}" };
		}

		bool CompareNameToFileName(string fileName)
		{
			// For example, "Main.CS" becomes "Main" and matches a holder named "Main". After the
			// suffix is stripped, the comparison is case-sensitive.
			if(fileName.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
				fileName = fileName.Substring(0, fileName.Length - 3);
			return fileName == CodeHolderName;
		}

		void TryOpenCodeHolder(string fileName, int line, int column)
		{
			if(fileName.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
				fileName = fileName.Substring(0, fileName.Length - 3);
			// The parent opens or activates the editor of the holder named by the file and moves
			// it to the error position.
			_parentNDCode.OpenOrActivateCodeEditor(fileName, line, column);
		}

		#endregion Methods

		#region IUINDCodeDialogs

		public object CancelButtonContent
		{
			get
			{
				return "Close";
			}
		}

		/// <summary>
		/// Determines if the content of this holder is modified.
		/// </summary>
		public bool IsModified
		{
			get
			{
				return theEditor.IsModified;
			}
		}

		public bool Validate(out string errstr)
		{
			// The checks run in order and return the first failure. Assigning the name to a
			// throwaway FrameworkElement throws for anything WPF rejects as an element name, so
			// holder names must follow those rules.
			errstr = string.Empty;

			var name = tbCodeHolderName.Text;
			if(string.IsNullOrWhiteSpace(name))
			{
				errstr = "Code holder name is required.";
				return false;
			}
			try
			{
				var fe = new FrameworkElement();
				fe.Name = name;
			}
			catch(Exception exc)
			{
				errstr = "Invalid name.\r\n" + exc.Message;
				return false;
			}

			if(!IsNameUnique(tbCodeHolderName.Text, _parentNDCode.Codes))
			{
				errstr = "The name of the CodeHolder must be unique in this context.";
				return false;
			}

			return true;
		}

		public bool ShowMaximized
		{
			get 
			{
				// Only a stored true value maximizes the window, because the comparison with true
				// turns any other value into false.
				return StudioConfig.GetBool("Calrerix.Forms.Designer.Settings", "CodeEditorMaximizeWindow") == true;
			}
		}

		public bool AllowMaximize
		{
			get
			{
				return false;
			}
		}

		public void OnWindowActivated()
		{
			// Refreshes _referencedCodes each time the window is activated, so the references
			// reflect holders edited in other windows in the meantime.
			var refs = GatherReferencedCodes();
			Array.Resize(ref refs, refs.Length+1);
			refs[refs.Length-1] = new SourceCodeInfo(){ Code = GetCode(), FileName = CodeHolderName };
		}

		public IEnumerable<Microsoft.CodeAnalysis.SyntaxTree> GetSyntaxTrees()
		{
			// References are gathered lazily on the first request. Only the referenced sources are
			// yielded, each parsed with its file name as the path, and the editor's own text is
			// not among them.
			if(_referencedCodes == null)
				GatherReferencedCodes();
			if(_referencedCodes != null)
				foreach(var code in _referencedCodes)
					yield return CSharpSyntaxTree.ParseText(code.Code, null, code.FileName, null);
		}

		#endregion IUINDCodeDialogs

		#region Events

		/// <summary>
		/// Raised by FireRequestSave only after validation passes, with this control as sender and
		/// null arguments.
		/// </summary>
		public event RoutedEventHandler RequestSave;

		#endregion Events

		#region Overrides

		/// <summary>
		/// An Escape that bubbles this far closes the host window with a false result.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
		{
			switch(e.Key)
			{
				case Key.Escape:
					CloseWindow(false);
					e.Handled = true;
					return;
			}
			base.OnKeyDown(e);
		}

		/// <summary>
		/// Escape is handled here while the error panel is open, so it only closes the panel and
		/// never reaches OnKeyDown to close the window. Keys listed in this switch skip
		/// base.OnPreviewKeyDown even when their modifiers do not match.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			var modifiers = Keyboard.Modifiers;

			switch(e.Key)
			{
				case Key.Escape:
					{
						if(slideGrid.IsPanelOpen)
						{
							btnErrs.IsChecked = false;
							e.Handled = true;
						}
					}
					break;

				case Key.F7:
					if(modifiers == ModifierKeys.None)
					{
						TestBuildCode();
						e.Handled = true;
					}
					break;

				// Ctrl+F8 is consumed without any action, which keeps it away from the editor.
				case Key.F8:
					if(modifiers == ModifierKeys.Control)
					{
						e.Handled = true;
					}
					break;

				case Key.F11:
					if(modifiers == ModifierKeys.None)
					{
						GenerateServiceReference();
						e.Handled = true;
					}
					break;

				case Key.F:
					if(modifiers == ModifierKeys.Control)
					{
						theEditor.Find();
						theEditor.Focus();
						e.Handled = true;
					}
					break;

				case Key.G:
					if(modifiers == ModifierKeys.Control)
					{
						CodeEditorCommands.GotoLine.Execute(null, theEditor);
						theEditor.Focus();
						e.Handled = true;
					}
					break;
				case Key.S:
					if(modifiers == ModifierKeys.Control)
					{
						FireRequestSave();
						e.Handled = true;
					}
					break;

				case Key.Oem2:
				case Key.Divide:	// Comment lines
					if(modifiers == ModifierKeys.Control)
					{
						CodeEditorCommands.Comment.Execute(null, theEditor);
						theEditor.Focus();
					}
					else if(modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
					{
						CodeEditorCommands.Uncomment.Execute(null, theEditor);
						theEditor.Focus();
						e.Handled = true;
					}
					break;
				default:
					base.OnPreviewKeyDown(e);
					break;
			}
		}

		void btnCheckCodeSyntax_Click(object sender, RoutedEventArgs e)
		{
			TestBuildCode();
			e.Handled = true;
		}

		/// <summary>
		/// The toggle's checked state drives the sliding error panel, and TestBuildCode checks it
		/// to reveal the build results.
		/// </summary>
		void btnErrs_Checked(object sender, RoutedEventArgs e)
		{
			slideGrid.ShowPanel(true);
		}

		void btnErrs_Unchecked(object sender, RoutedEventArgs e)
		{
			// Closing the panel returns keyboard focus to the editor.
			slideGrid.ShowPanel(false);
			theEditor.Focus();
		}

		void menuGenServiceRef_Click(object sender, RoutedEventArgs e)
		{
			GenerateServiceReference();
			e.Handled = true;
		}

		void menuGenControlsFields_Click(object sender, RoutedEventArgs e)
		{
			GenerateControlsFields();
			e.Handled = true;
		}

		void theEditor_GotFocus(object sender, RoutedEventArgs e)
		{
			// Close errors list if opened
			if(slideGrid.IsPanelOpen)
				btnErrs.IsChecked = false;
		}

		void menuSave_Click(object sender, RoutedEventArgs e)
		{
			FireRequestSave();
		}

		void menuFind_Click(object sender, RoutedEventArgs e)
		{
			theEditor.Focus();
			theEditor.Find();
		}

		void menuGoto_Click(object sender, RoutedEventArgs e)
		{
			CodeEditorCommands.GotoLine.Execute(null, theEditor);
			theEditor.Focus();
		}

		void menuComment_Click(object sender, RoutedEventArgs e)
		{
			CodeEditorCommands.Comment.Execute(null, theEditor);
			theEditor.Focus();
		}

		void menuUncomment_Click(object sender, RoutedEventArgs e)
		{
			CodeEditorCommands.Uncomment.Execute(null, theEditor);
			theEditor.Focus();
		}

		void listErrs_ItemActivated(object sender, RoutedEventArgs e)
		{
			// Use the selected error only!
			var item = sender as FrameworkElement;
			if(item != null)
			{
				var errInfo = item.DataContext as CompileErrorInfo;
				// Errors with a line of zero or less are ignored. An error with no file name, or
				// one naming this holder, jumps within this editor, and any other error opens the
				// named holder.
				if(errInfo != null && errInfo.Line > 0)
				{
					if(string.IsNullOrEmpty(errInfo.FileName) ||
						CompareNameToFileName(errInfo.FileName))
						GotoLine(errInfo.Line, errInfo.Column);
					else
						TryOpenCodeHolder(errInfo.FileName, errInfo.Line, errInfo.Column);
				}
			}
		}

		private void tbCodeHolderName_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Renaming alone counts as a modification, so a name change can be saved even when the
			// code is unchanged.
			theEditor.IsModified = true;
		}

		#endregion Overrides

		#region Static methods and fields

		/// <summary>
		/// Replaced each time a download starts. It cancels the name request and the wait for
		/// downloads, but not the individual library downloads.
		/// </summary>
		private static CancellationTokenSource _csc;
		/// <summary>
		/// Set only after every runtime library downloads successfully, and shared by all editor
		/// instances.
		/// </summary>
		private static bool _isRuntimeDownloaded;
		private static object _isRuntimeDownloadedLock = new object();

		#endregion Static methods and fields
	}
}
