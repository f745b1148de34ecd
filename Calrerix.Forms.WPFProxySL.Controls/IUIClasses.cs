/*
 * Declares shared enums, delegates, a struct and interfaces for the form controls. They cover
 * render, encryption and signature formats, mask and date display options, page layout, and
 * repeat-section layout. They also define what child forms and code dialogs expose to host code.
 * There is no logic here; the types only fix the names, signatures and numeric values that other
 * code relies on.
 */
namespace Calrerix.Forms.Silverlight.Controls 
{
  using System;
  using System.Xml.Linq;
  using System.Windows;

  /// <summary>
  /// The values are set explicitly, so Custom is 0 and is the value of any unassigned field of this
  /// type, while Html5 is 1.
  /// </summary>
  public enum ClientRenderType
  {
    Html5 = 1,
    Custom = 0
  }

  public enum EEncryptionFormat
  {
    noenc,
    xmlenc,
  }

  public enum ESignatureFormat
  {
    nosign,
    xmldsig,
    xades
  }
    
  public enum EXadesSignatureType
  { 
    xades_ebe,
    xades_t,
    xades_c,
    xades_x,
    xades_x_l// X-long
  }

  /// <summary>
  /// The members combine as bits: IncludePrompt 1, IncludeLiterals 2 and IncludeDecimalSymbols 4.
  /// Each combined member is their sum; for example, IncludePromptAndDecimals is 1 | 4 = 5, and
  /// ExcludePromptAndLiterals is 0, with no bit set.
  /// </summary>
  [Flags]
  public enum MaskFormat
  {
    IncludePrompt = 1,
    IncludeLiterals = 2,
    IncludeDecimalSymbols = 4,
    IncludePromptAndLiterals = 3,
    IncludePromptAndDecimals = 5,
    ExcludePromptAndLiterals = 0
  }

  public enum HeaderFooterKind
  {
    Header,
    Footer
  }

  public enum NDDatePickerFormat 
  {
    Long,
    Short,
    Custom
  }
  
  public interface IChildForm
  {
    string CurrentCulture { get; set; }

    void Show();
    bool Close(bool? dialogResult);

    bool IsEnabled { get; set; }

    FrameworkElement FindElement(string elementName);
    /// <summary>
    /// The generic overload limits the result to FrameworkElement subtypes, so callers get a typed
    /// element without casting.
    /// </summary>
    T FindElement<T>(string elementName) where T : FrameworkElement;

    // external data
    void LoadExternalData(string xmlData, string targetSystemKey);
    /// <summary>
    /// The two overloads take the same external data as raw XML text or as a parsed XDocument, each
    /// keyed by a target system.
    /// </summary>
    void LoadExternalData(XDocument xData, string targetSystemKey);
    XDocument GetTransformedData(string targetSystemKey);

    // localized strings
    string GetLocalizedString(string stringKey);

    // metadata
    string ClientSecurityToken { get; }
    string GetMetadataValue(string key);

    void RegisterValidationRole(FrameworkElement element, ValidationRole role);
    /// <summary>
    /// Removal takes only the element, with no role argument.
    /// </summary>
    void RemoveValidationRole(FrameworkElement element);

    void RegisterValidation(FrameworkElement element, ValidationRole role);
    void RemoveValidation(FrameworkElement element);
  }

  /// <summary>
  /// Two points are held as public mutable fields; as a struct, the pair is copied on each
  /// assignment or pass by value.
  /// </summary>
  public struct PointPair
  {
    public Point a;  // point
    public Point b;
  }

  public enum NDFormPageType
  {
    Default,
    Canvas,
    StackPanel,
  }
  
  internal interface IUINDCodeDialogs
  {
    /// <summary>
    /// Returns whether validation passed and reports the error text through the out parameter.
    /// </summary>
    bool Validate(out string errstr);
    bool IsModified { get; }
    bool ShowMaximized { get; }
    bool AllowMaximize { get; }
    
    void OnWindowActivated();
  }

  /// <summary>
  /// Cell mouse click event handler
  /// </summary>
  public delegate void CellMouseClickEventHandler(object sender, CellMouseClickEventArgs e);

  /// <summary>
  /// FormOpening event handler
  /// </summary>
  public delegate void FormOpeningEventHandler(object sender, FormOpeningEventArgs e);

  /// <summary>
  /// FormClosed event handler
  /// </summary>
  public delegate void FormClosedEventHandler(object sender, FormClosedEventArgs e);

  /// <summary>
  /// NDDataGridCellEditEnding event handler
  /// </summary>
  public delegate void NDDataGridCellEditEndingEventHandler(object sender, NDDataGridCellEditEndingEventArgs e);

  /// <summary>
  /// DeletingItem event handler
  /// </summary>
  public delegate void DeletingItemEventHandler(object sender, DeletingItemEventArgs e);

  /// <summary>
  /// RepeatSection event handler
  /// </summary>
  public delegate void RepeatSectionEventHandler(object sender, RepeatSectionEventArgs e);

  public enum RepeatSectionExpandDirection
  {
    RightThenDown,
    OnlyDown
  }
  
  public enum RepeatSectionPageBehavior
  {
    DoNothing,
    InsertPageAfterThis,
    AddAsLast,
    ExpandCurrentPage
  }
}
