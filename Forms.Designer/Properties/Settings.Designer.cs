namespace Calrerix.Studio.Properties {


  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
  internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
    
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    
    public static Settings Default {
      get {
        return defaultInstance;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string DockingLayoutXml {
      get {
        return ((string)(this["DockingLayoutXml"]));
      }
      set {
        this["DockingLayoutXml"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string LastOpenProjectPath {
      get {
        return ((string)(this["LastOpenProjectPath"]));
      }
      set {
        this["LastOpenProjectPath"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string LastOpenFilePath {
      get {
        return ((string)(this["LastOpenFilePath"]));
      }
      set {
        this["LastOpenFilePath"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string LastNewProjectPath {
      get {
        return ((string)(this["LastNewProjectPath"]));
      }
      set {
        this["LastNewProjectPath"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool IsUpgradeNeeded {
      get {
        return ((bool)(this["IsUpgradeNeeded"]));
      }
      set {
        this["IsUpgradeNeeded"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string RecentProjectsXml {
      get {
        return ((string)(this["RecentProjectsXml"]));
      }
      set {
        this["RecentProjectsXml"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string LastCustomAssemblyPath {
      get {
        return ((string)(this["LastCustomAssemblyPath"]));
      }
      set {
        this["LastCustomAssemblyPath"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string LastOpenXmlSchemaPath {
      get {
        return ((string)(this["LastOpenXmlSchemaPath"]));
      }
      set {
        this["LastOpenXmlSchemaPath"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("")]
    public string LastSerializeSchemaPath {
      get {
        return ((string)(this["LastSerializeSchemaPath"]));
      }
      set {
        this["LastSerializeSchemaPath"] = value;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool UseRecycleBin {
      get {
        return ((bool)(this["UseRecycleBin"]));
      }
      set {
        this["UseRecycleBin"] = value;
      }
    }
    
    private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
    }
    
    private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
    }
  }
}
