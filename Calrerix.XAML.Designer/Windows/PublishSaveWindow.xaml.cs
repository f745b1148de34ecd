/*
 * Collects a form template's name, description and label and saves or publishes it through a form
 * server client, either as one template or as one template per view. Users enter through the Save
 * and Publish buttons after ValidateData passes; callers with a hidden window use
 * SavePublishDirectAsync. Both routes reach PublishSaveTemplatesAsync, which takes the
 * single-template path when Views is null and the per-view path otherwise. _newTemplate is shared
 * state: it is preloaded when the explorer tree loads or fetched on demand, filled with XAML,
 * mappings, localizations and folder, and then replaced by the template the server returns.
 * CreateDataExchange must run before any server call, because it creates _fsc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calrerix.Forms.Render.FormServer;
using Calrerix.Forms.Render.FormServer.Data;
using Calrerix.Forms.Render.FormServer.Services;
using Calrerix.Forms.Render.FormServer.Services.RESTful;
using Calrerix.Forms.Silverlight.Render.FormsExplorer;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Exceptions;
using Calrerix.Studio.Core.Localization;
using Calrerix.Studio.Core.Windows;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Data;
using Calrerix.XAML.Designer.Editors;
using Calrerix.XAML.Designer.Project.Converters;
using Calrerix.XAML.Designer.Properties;
using static Calrerix.XAML.Designer.XamlProjectAddin;

namespace Calrerix.XAML.Designer.Windows
{
public partial class PublishSaveWindow : BaseWindow
{
	#region members

	/// <summary>
	/// Created by CreateDataExchange and reused for every later server call.
	/// </summary>
	private FormServerClient _fsc;
	/// <summary>
	/// SavePublishAsync and PublishSaveMultiTemplates write this field directly, so the version
	/// label set by FormVersion is not refreshed there.
	/// </summary>
	private int? _formVer;
	/// <summary>
	/// Set by InspectException on a message security failure; once set, formsExplorer1_TreeLoaded
	/// skips preloading templates.
	/// </summary>
	private bool _isFSError = false;
	private LocalizationsCollection _localizations;
	/// <summary>
	/// In per-view mode this holds the first view's template, whose Uid is given to later views in
	/// the Free state.
	/// </summary>
	private Template _newTemplate = null;
	private XmlSchemaMap _schemaMap;
	private TargetSystem _targetSystem;
	/// <summary>
	/// Stored by SavePublishDirectAsync and invoked only after a successful save that closed a
	/// hidden window.
	/// </summary>
	private WindowClosed _closedCallback;

	#endregion members

	#region constructors + destructor


	public PublishSaveWindow()
	{
		InitializeComponent();
	}


	#endregion constructors + destructor


	#region properties

	public string FormXaml
	{
		get;
		set;
	}


	public Guid FormUid
	{
		get;
		set;
	}


	public int? FormVersion
	{
		get
		{
			return _formVer;
		}
		set
		{
			_formVer = value;
			lblVersion.Text = string.Format("Current version: {0}", TTVersionConverter.ConvertToString(value));
		}
	}


	public string FormName
	{
		get
		{
			return txtName.Text;
		}
		set
		{
			txtName.Text = value;
		}
	}


	public string FormDescription
	{
		get
		{
			return txtDesc.Text;
		}
		set
		{
			txtDesc.Text = value;
		}
	}


	public string FormLabel
	{
		get
		{
			return txtLabel.Text;
		}
		set
		{
			txtLabel.Text = value;
		}
	}


	public XmlSchemaMap FormSchema
	{
		get
		{
			return _schemaMap;
		}
		set
		{
			_schemaMap = value;
			if (value != null)
			{
				// Setting a schema also copies its target system through FormTargetSystem, whose
				// setter clones it.
				FormTargetSystem = value.TargetSystem;
			}
		}
	}


	public bool FormServerErrorOccurred
	{
		get
		{ 
			return _isFSError;
		}
	}


	public TargetSystem FormTargetSystem
	{
		get
		{
			return _targetSystem;
		}
		set
		{
			// Only Uid and Name are copied, so later edits to _targetSystem in SavePublishAsync
			// leave the caller's object untouched.
			_targetSystem = new TargetSystem()
			{
				Uid = value.Uid,
				Name = value.Name,
			};
		}
	}


	public bool IsPublishMode
	{
		get
		{
			// The mode is not stored separately; it is read back from the publish button's
			// visibility.
			return btnPublish.Visibility == Visibility.Visible;
		}
		set
		{
			if (value)
			{
				var res = (Resources["iconPublish"] as Image);
				Title = "Publish Template";
				Icon = res.Source;
				btnPublish.Visibility = Visibility.Visible;
				btnSave.Visibility = Visibility.Hidden;
				// The label panel is shown only when publishing, matching ValidateData, which
				// requires a label only in publish mode.
				panelLabel.Visibility = Visibility.Visible;
			} else {
				var res = (Resources["iconExport"] as Image);
				Title = "Save Template";
				Icon = res.Source;
				btnPublish.Visibility = Visibility.Hidden;
				btnSave.Visibility = Visibility.Visible;
				panelLabel.Visibility = Visibility.Collapsed;
			}
		}
	}

	public bool IsSingleViewMode
	{
		get
		{
			// A list with exactly one view also counts as single view, yet
			// PublishSaveTemplatesAsync still takes the per-view path for any non-null Views.
			return Views == null || Views.Count == 1;
		}
	}


	public LocalizationsCollection Localizations
	{
		set
		{
			_localizations = value;
		}
	}

	public bool IsFormInfoMode
	{
		get
		{
			return PanelFormInfo.IsVisible;
		}
		set
		{
			PanelFormInfo.Visibility = value == true ? Visibility.Visible : Visibility.Collapsed;
		}
	}

	public IList<PublishSaveViewItem> Views
	{
		get;
		set;
	}

	#endregion properties
	
	#region methods
	/// <summary>
	/// Returns false and closes the window if the client cannot be created. Otherwise it returns
	/// the save or publish result, and the callback fires only if the window was hidden.
	/// </summary>
	public async Task<bool> SavePublishDirectAsync(WindowClosed callback)
	{
		_closedCallback = callback;
		if (!CreateDataExchange()) { Close(); return false; }
		return await PublishSaveTemplatesAsync(IsPublishMode, !IsSingleViewMode);
	}


	/// <summary>
	/// Returns false only when creating the client throws, after showing the exception. The
	/// explorer receives the client only if it is visible when the client is first created.
	/// </summary>
	private bool CreateDataExchange()
	{
		try
		{
			if (_fsc == null)
			{
				_fsc = FormServerServices.CreateFormServerClient();
				if (formsExplorer1.Visibility == Visibility.Visible)
					formsExplorer1.FormServerService = _fsc;
			}
		}
		catch (Exception ex)
		{
			StudioSandbox.ShowException(ex);
			return false;
		}
		return true;
	}


	/// <summary>
	/// Version is left null, and a null viewItem gives a null ViewName, which the single-template
	/// path uses.
	/// </summary>
	private Template BuildTemplateFromData(PublishSaveViewItem viewItem)
	{
		var template = new Template
		{
			Uid = FormUid,
			Name = FormName,
			Description = FormDescription,
			Label = FormLabel,
			Version = null,
			ViewName = viewItem?.Name
		};
		return template;
	}


	/// <summary>
	/// Tries the last version first and falls back to LoadFormTemplateViewAsync when that yields
	/// null. No server call is made when FormUid is empty, so the result is then null.
	/// </summary>
	private async Task<Template> GetTemplateLastVersionAsync(PublishSaveViewItem viewItem)
	{
		Template template = null;
		try
		{
			CanvasDesignerControl.StudioActionStart(Properties.Resources.MsgLoadTemplate, null);
			CreateDataExchange();
			if (FormUid != Guid.Empty)
			{
				template = await _fsc.DesignService.LoadFormTemplateViewLastVersionAsync(FormUid, null, viewItem?.Name);
				if (template == null) template = await _fsc.DesignService.LoadFormTemplateViewAsync(FormUid, null, null, viewItem?.Name);
			}
			
			if (template != null)
			{
				if (template.FolderUid != null)
				{
					// The explorer's selected folder is later copied into FolderUid by both save
					// paths, so the stored folder becomes the default target.
					formsExplorer1.SelectFolder(template.FolderUid.Value);
					template.Version = null;
				}
			}
			return template;
		}
		
		catch (FaultException<ExceptionDetail>)
		{
			// A service fault is silent and returns whatever was loaded before it, which is null
			// if the first call faulted.
			return template;
		}
		catch (AggregateException aex)
		{
			// An AggregateException that wraps exactly one service fault is silent; any other is
			// shown. Both return null.
			if (aex.InnerExceptions.Count != 1 || !(aex.InnerExceptions[0] is FaultException<ExceptionDetail>))
			{
				ShowError(aex);
			}
			return null;
		}
		catch (HttpResponseCodeException hrex)
		{
			// An HTTP 422 response returns null without a message; other status codes are shown
			// first.
			if ((int)hrex.HttpCode != 422) ShowError(hrex);
			return null;
		}
		catch (Exception ex)
		{
			ShowError(ex);
			return null;
		}
		finally
		{
			// Runs on every exit, so the busy indicator started above never stays on.
			CanvasDesignerControl.StudioActionStop();
		}
	}


	private Exception InspectException(Exception ex)
	{ 
		// Wraps message security failures in a localized SecurityException and sets the flag
		// exposed by FormServerErrorOccurred.
		if (ex is System.ServiceModel.Security.MessageSecurityException)
		{
			ex = new SecurityException(Properties.Resources.ErrFSSecurity, ex);
			_isFSError = true;
		}
		return ex;
	}


	private async Task<bool> PublishSaveTemplatesAsync(bool isPublish, bool isMulti)
	{
		// A null Views selects the single-template path; any list, even one with one item, goes
		// through PublishSaveMultiTemplates.
		var success = await (Views == null ? SavePublishAsync(isPublish) : PublishSaveMultiTemplates(isPublish)); //Save/Publish data: FormUID, FormVer, FormName, FormDescription
		
		if (success)
		{
			// DialogResult can close only a window shown as a dialog, so a hidden window is closed
			// explicitly and the caller is notified through the callback.
			if(IsVisible) DialogResult = true;
			else
			{
				Close();
				_closedCallback?.Invoke(this);
			}
		}
		return success;
	}


	private async Task<bool> SavePublishAsync(bool publish)
	{
		try
		{
			Cursor = Cursors.Wait;
			if (_newTemplate == null)
			{
				// A visible window builds the template from its text boxes; a hidden one loads the
				// last stored version, and a null result aborts.
				if (IsVisible)
					_newTemplate = BuildTemplateFromData(null);
				else _newTemplate = await GetTemplateLastVersionAsync(null);
				if (_newTemplate == null) return false;
			}
			else if (_newTemplate.State == TemplateState.Free) _newTemplate.Uid = Guid.Empty;
			if (_newTemplate == null) return false;
			// Only a visible window overrides name and description; a hidden one keeps the loaded
			// values.
			if (IsVisible)
			{
				_newTemplate.Name = FormName;
				_newTemplate.Description = FormDescription;
			}

			_newTemplate.Data = FormXaml;
			if (_newTemplate.DataMappings == null) _newTemplate.DataMappings = new List<TemplateDataMapping>(1);
			TemplateDataMapping tmap = null;
			TargetSystem tsystem = null;
			if (_schemaMap != null && _schemaMap.RootElement != null)
			{
				// Only the first mapping is examined. If it has no target system, tsystem stays
				// null.
				foreach (var dataMap in _newTemplate.DataMappings)
				{
					tmap = dataMap;
					if (tmap.TargetSystem == null) break; //tsystem - null
					tsystem = new TargetSystem() { Uid = dataMap.TargetSystem.Uid, Name = dataMap.TargetSystem.Name, };
					break;
				}
				if (tmap == null)
				{
					tmap = new TemplateDataMapping();
					_newTemplate.DataMappings.Add(tmap);
				}
				tmap.XmlMappingData = _schemaMap.GetXml().OuterXml;
				// Example: the stored mapping targets system A while _targetSystem holds B with a
				// non-empty Uid. The default target system is then requested again and replaces
				// _targetSystem before being attached.
				if (_targetSystem != null && !_targetSystem.IsEmpty)
				{
					if (_targetSystem.Uid != Guid.Empty //Before publishing mapping can be changed while saving, 
						&& (tsystem == null || tsystem.Uid != _targetSystem.Uid)) //so check ids, if not equal - request actual ids
					{
						_targetSystem = await SchemaTargetWindow.GetDefaultTargetSystemAsync();
					}
					// The mapping gets a target only when the Uid has a value.
					if (_targetSystem.Uid != null)
						tmap.TargetSystem = new MappingTargetSystem
						{ Uid = _targetSystem.Uid.Value, Name = _targetSystem.Name };
				}
			}
			else _newTemplate.DataMappings.Clear();
			// Localizations are rebuilt from _localizations on every save, and Resources is always
			// sent as an empty list.
			_newTemplate.Localizations = new List<TemplateLocalization>();
			if (_localizations != null)
			{
				foreach (string key in _localizations.Keys)
				{
					var tl = new TemplateLocalization();
					tl.Language = key;
					tl.XmlData = _localizations[key] != null ? _localizations[key].GetXml() : null;
					_newTemplate.Localizations.Add(tl);
				}
			}
			_newTemplate.Resources = new List<TemplateResource>();
			if (formsExplorer1.SelectedFolder != null) _newTemplate.FolderUid = formsExplorer1.SelectedFolder.Uid;

			if (!publish)
			{
				CanvasDesignerControl.StudioActionStart(Properties.Resources.MsgSaveTemplates, null);
				var tpl = await _fsc.DesignService.SaveFormTemplateAsync(_newTemplate);
				_newTemplate = tpl;
			}
			else
			{
				CanvasDesignerControl.StudioActionStart(Properties.Resources.MsgPublishTemplates, null);
				// Publishing also takes label and description straight from the text boxes.
				_newTemplate.Label = txtLabel.Text;
				_newTemplate.Description = txtDesc.Text;
				var tpl = await _fsc.DesignService.PublishFormTemplateAsync(_newTemplate);
				_newTemplate = tpl;
			}

			// The returned template replaces _newTemplate, so its Uid and version become the basis
			// for the next save.
			FormUid = _newTemplate.Uid;
			_formVer = _newTemplate.Version;
			FormName = _newTemplate.Name;
			FormDescription = _newTemplate.Description;
			// The target system is copied back from the first mapping of the returned template.
			if (tmap != null && tmap.TargetSystem != null)
			{
				foreach (var dataMap in _newTemplate.DataMappings)
				{
					_targetSystem.Uid = dataMap.TargetSystem.Uid;
					_targetSystem.Name = dataMap.TargetSystem.Name;
					break;
				}
			}

			Window wnd = this;
			// A hidden window cannot own the message box, so the application window is used
			// instead.
			if (Visibility != Visibility.Visible) wnd = StudioSandbox.AppWindow;
			if (publish) MessageBox.Show(wnd,
				string.Format(Properties.Resources.MsgPublishOK, _formVer),
				Properties.Resources.CaptionPublish, MessageBoxButton.OK, MessageBoxImage.Information);
			else MessageBox.Show(wnd,
				Properties.Resources.MsgSaveOK,
				Properties.Resources.CaptionSave, MessageBoxButton.OK, MessageBoxImage.Information);
		}
		catch (Exception ex)
		{
			ShowError(ex);
			return false;
		}
		finally
		{
			Cursor = null;
			CanvasDesignerControl.StudioActionStop();
		}
		return true;
	}


	private void ShowError(Exception ex)
	{
		formsExplorer1.Reset();
		ex = InspectException(ex);
		StudioSandbox.ShowException(ex);
	}


	private bool ValidateData()
	{
		var mv = new MultiValidator();
		// The field name shown in the error is the label's text with any trailing colon trimmed; a
		// name is always required.
		mv.CheckIsEmpty(txtName.Text, lblName.Text.TrimEnd(':'));
		if (IsPublishMode)
			mv.CheckIsEmpty(txtLabel.Text, lblLabel.Text.TrimEnd(':'));
		if (mv.HasErrors)
		{
			mv.ShowErrors(this);
			return false;
		}
		return true;
	}




	/// <summary>
	/// Prepares each view's template here; the sending itself is left to PublishSaveViewsWindow,
	/// whose Success decides the result.
	/// </summary>
	private async Task<bool> PublishSaveMultiTemplates(bool isPublish)
	{
		try
		{
			CanvasDesignerControl.StudioActionStart(isPublish ? Properties.Resources.MsgPublishTemplates : Properties.Resources.MsgSaveTemplates, null);
			// The default target system is fetched once and shared by every view; a null Uid means
			// the mappings get no target.
			var defaultTarget = await SchemaTargetWindow.GetDefaultTargetSystemAsync();
			MappingTargetSystem ts = null;
			if (defaultTarget.Uid != null)
				ts = new MappingTargetSystem
				{ Name = defaultTarget.Name, Uid = defaultTarget.Uid.Value };
			foreach (var viewItem in Views)
			{
				if (viewItem.Template == null)
				{ 
					if(IsVisible) viewItem.Template = BuildTemplateFromData(viewItem);
					else
					{
						viewItem.Template = await GetTemplateLastVersionAsync(viewItem);
						if (viewItem.Template == null)
						{
							return false;
						}
					}
				}
				else if (viewItem.Template.State == TemplateState.Free) viewItem.Template.Uid = _newTemplate == null ? Guid.NewGuid() : _newTemplate.Uid;
				if (viewItem.Template == null)
				{
					return false;
				}
				if (_newTemplate == null)
				{
					_newTemplate = viewItem.Template;
				}

				if (viewItem.Template.DataMappings == null) viewItem.Template.DataMappings = new List<TemplateDataMapping>(1);
				TemplateDataMapping tmap;
				if (_schemaMap != null && _schemaMap.RootElement != null)
				{
					tmap = null;
					foreach (var dataMap in viewItem.Template.DataMappings)
					{
						tmap = dataMap;
						break;
					}
					if (tmap == null)
					{
						tmap = new TemplateDataMapping();
						viewItem.Template.DataMappings.Add(tmap);
					}
					tmap.XmlMappingData = _schemaMap.GetXml().OuterXml;
					tmap.TargetSystem = ts;
				}
				else viewItem.Template.DataMappings.Clear();
				var localizations = new List<TemplateLocalization>();
				foreach (var key in viewItem.Localizations.Keys)
				{
					// An existing localization for the same language is reused and its XmlData
					// refreshed. Languages missing from viewItem.Localizations are dropped.
					var tl = viewItem.Template.Localizations?.FirstOrDefault(l => l.Language == key) ?? new TemplateLocalization { Language = key, XmlData = viewItem.Localizations[key]?.GetXml() };
					tl.XmlData = viewItem.Localizations[key]?.GetXml();
					localizations.Add(tl);
				}
				viewItem.Template.Localizations = localizations; 
				viewItem.Template.Resources = new List<TemplateResource>();
				viewItem.Template.ViewName = viewItem.Name;
				viewItem.Template.Label = FormLabel;
				// A view's own description wins over the form's when it is non-null.
				viewItem.Template.Description = viewItem.Description ?? FormDescription;
				
				if (formsExplorer1.SelectedFolder != null) viewItem.Template.FolderUid = formsExplorer1.SelectedFolder.Uid;
			}

			var windForm = new PublishSaveViewsWindow(Views, FormName, isPublish)
			{
				Owner = IsVisible ? this : Owner
			};
			windForm.ShowDialog();
			var success = windForm.Success;
			if (success == true)
			{
				// The view with a null Name stands for the main form and supplies FormUid, version
				// and name. A success message is shown only for publishing.
				var forview = Views.FirstOrDefault(v => v.Name == null);
				if (forview != null)
				{
					FormUid = forview.Template.Uid;
					_formVer = forview.Template.Version;
					FormName = forview.Template.Name;
				}
				if (isPublish) MessageBox.Show(this,
				string.Format(Properties.Resources.MsgPublishOK, _formVer),
				Properties.Resources.CaptionPublish, MessageBoxButton.OK, MessageBoxImage.Information);
			}
			else return false;
		}
		catch (Exception ex)
		{
			ShowError(ex);
			return false;
		}
		finally
		{
			CanvasDesignerControl.StudioActionStop();
		}
		return true;
	}


	#endregion methods


	#region event handlers

	
	private void btnCancel_Click(object sender, RoutedEventArgs e)
	{
		// Setting DialogResult closes the dialog with a false result.
		DialogResult = false;
		e.Handled = true;
	}


	private async void btnPublish_Click(object sender, RoutedEventArgs e)
	{
		if (ValidateData())
			await PublishSaveTemplatesAsync(true, !IsSingleViewMode);
	}


	private async void BtnSave_Click(object sender, RoutedEventArgs e)
	{
		if (ValidateData())
			await PublishSaveTemplatesAsync(false, !IsSingleViewMode);
	}


	private async void formsExplorer1_TreeLoaded(object sender, EventArgs e)
	{
		// The buttons are enabled whenever the tree loads, even when preloading is then skipped.
		btnPublish.IsEnabled = true;
		btnSave.IsEnabled = true;


		if (_isFSError)
			return;

		if (IsVisible)
		{
			if(IsSingleViewMode)
			{
				_newTemplate = await GetTemplateLastVersionAsync(null);
			}
			else
			{
				// Views are loaded in order, and loading stops at the first view with no template.
				foreach(var view in Views)
				{
					view.Template = await GetTemplateLastVersionAsync(view);
					if (view.Template == null) return;
					if(_newTemplate == null) _newTemplate = view.Template;
				}
			}
		}
	}


	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		// Top margin is fixed at 65; the other sides use the system's resize frame sizes.
		var margins = new Thickness(SystemParameters.ResizeFrameVerticalBorderWidth, 65,
			SystemParameters.ResizeFrameVerticalBorderWidth, SystemParameters.ResizeFrameHorizontalBorderHeight);
		ApplyGlassMargins(margins);

		// Creating the client here, while the explorer may be visible, hands the client to the
		// explorer.
		CreateDataExchange();

		TextBox txt = null;
		// In publish mode the label box gets focus first; otherwise the name box does.
		if (txtLabel.IsVisible) txt = txtLabel;
		else if (txtName.IsVisible) txt = txtName;
		if(txt != null)
		{
			txt.Focus();
			txt.SelectAll();
		}
	}


	#endregion event handlers

	/// <summary>
	/// Signature of the callback stored by SavePublishDirectAsync.
	/// </summary>
	public delegate void WindowClosed(PublishSaveWindow window);
}
}
