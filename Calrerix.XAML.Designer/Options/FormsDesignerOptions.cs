using System;
using System.Text;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.Configuration;
using Calrerix.Studio.Core.Designers;
using System.Windows.Media;
using Calrerix.XAML.Designer.Properties;

namespace Calrerix.XAML.Designer.Options
{
    /// <summary>
    /// Defines compatiablity configuration values for the Forms designer.
    /// </summary>
    public static class FormsDesignerOptions
    {
        #region Private fields

        const string SettingsSection = "Calrerix.Forms.Designer.Settings";

        static Color? _colorGrid;
        static Color? _colorSuperGrid;
        static LineStyle? _lineGrid;
        static DashStyle _dashGrid;
        static double? _sizeGrid;
        static double? _proximGrid;

        #endregion

        #region Designer compatiablity configuration

        /// <summary>
        /// Gets or sets the value of the number of decimals without rounding shown in the
        /// forms designer properties for the controls coordinate properties.
        /// </summary> 
        public static int ControlsCoordsDecimals
        {
            get { try { return StudioConfig.GetInt(SettingsSection, "ControlsCoordsDecimals") ?? Settings.Default.ControlsCoordsDecimals; } catch { return Settings.Default.ControlsCoordsDecimals; } }
            set { StudioConfig.Set(SettingsSection, "ControlsCoordsDecimals", value); }
        }

        /// <summary>
        /// Gets or sets the value of whether coordinates are rounded in forms designer properties.
        /// </summary> 
        public static bool UseCoordinatesRounding
        {
            get { try { return StudioConfig.GetBool(SettingsSection, "UseCoordinatesRounding") ?? Settings.Default.UseCoordinatesRounding; } catch { return Settings.Default.UseCoordinatesRounding; } }
            set { StudioConfig.Set(SettingsSection, "UseCoordinatesRounding", value); }
        }

        /// <summary>
        /// Gets or sets the value of the default dimensional font sizing units in the forms designer.
        /// </summary>
        public static FontSizeUnit DesignerDefaultFontSizeUnits
        {
            get { return StudioConfig.DefaultFontSizeUnits; }
            set { StudioConfig.DefaultFontSizeUnits = value; }
        }

        /// <summary>
        /// Gets or sets the value of of whether the grid is visible in the forms designer by default.
        /// </summary>
        public static bool DesignerUseGridOnFormOpen 
        {
            get { return StudioConfig.DesignerUseGridOnFormOpen; }
            set { StudioConfig.DesignerUseGridOnFormOpen = value; }
        }

        /// <summary>
        /// Gets or sets the value of whether the service connection is established using WCF instead of RESTful.
        /// </summary>
        public static bool LegacyFormServerService
        {
            get { return StudioConfig.GetString("FormServerServiceType") == "WCF"; }
            set { StudioConfig.Set("FormServerServiceType", value ? "WCF" : "REST"); }
        }

        /// <summary>
        /// Gets or sets the URL of the forms server used for interactive debugging with viewers.
        /// </summary>
        public static string FormsServerUrl
        {
            get { return StudioConfig.GetString("FormsServer"); }
            set { value = value?.TrimEnd('/') + "/"; StudioConfig.Set("FormsServer", value); }
        }

        /// <summary>
        /// Gets or sets the URL of the forms history server used for viewing server documents and setting localhost URLs.
        /// </summary>
        public static string FormsServerUrlHistory
        {
            get { return StudioConfig.GetString("FormsServerHistory"); }
            set { StudioConfig.Set("FormsServerHistory", value); }
        }

        /// <summary>
        /// Gets or sets the URL of the central (mobile) forms server used for push-publishing from mobile application.
        /// </summary>
        public static string FormsServerUrlCentral
        {
            get { return StudioConfig.GetString("FormsServerCentral"); }
            set { value = value?.TrimEnd('/') + "/"; StudioConfig.Set("FormsServerCentral", value); }
        }

        /// <summary>
        /// Gets or sets the URL of the central (mobile) forms history server used for push-publishing from mobile application.
        /// </summary>
        public static string FormsServerUrlHistoryCentral
        {
            get { return StudioConfig.GetString("FormsServerUrlHistoryCentral"); }
            set { StudioConfig.Set("FormsServerUrlHistoryCentral", value); }
        }

        /// <summary>
        /// Gets or sets the login name used for establishing the connection with Forms Service.
        /// </summary>
        public static string FormServerLogin
        {
            get { return StudioConfig.GetString("FormServerLogin"); }
            set { StudioConfig.Set("FormServerLogin", value); }
        }

        /// <summary>
        /// Gets or sets the password used for establishing the connection with Forms Service.
        /// </summary>
        public static string FormServerPassword
        {
            get { return StudioConfig.GetProtectedString("FormServerPassword"); }
            set { StudioConfig.SetProtected("FormServerPassword", value); }
        }

        /// <summary>
        /// Gets or sets the resource group used for establishing the connection with Forms Service.
        /// </summary>
        public static string FormServerResourceGroup
        {
            get { return StudioConfig.GetProtectedString("FormServerResourceGroup"); }
            set { StudioConfig.SetProtected("FormServerResourceGroup", value); }
        }

        /// <summary>
        /// Gets or sets the value of the default for bypass for untrusted SSL certificates revocation.
        /// </summary>
        public static bool SslCertTrustOverride
        {
            get { try { return StudioConfig.GetBool(SettingsSection, "SslCertTrustOverride") ?? false; } catch { return false; } }
            set { StudioConfig.Set(SettingsSection, "SslCertTrustOverride", value); }
        }

        public static bool? CodeEditorMaximizeWindow {
            get { return StudioConfig.GetBool(SettingsSection, "CodeEditorMaximizeWindow"); }
            set { StudioConfig.Set(SettingsSection, "CodeEditorMaximizeWindow", value); }
        }

        /// <summary>
        /// Gets or sets the value of the horizontal label distance from the element when it is
        /// dragged into the designer from an XML schema.
        /// </summary>
        public static int XmlSchemaDropLabelSpace
        {
            get { try { return StudioConfig.GetInt(SettingsSection, "XSchemaDropLabelSpace") ?? Settings.Default.XSchemaDropLabelSpace; } catch { return Settings.Default.XSchemaDropLabelSpace; } }
            set { StudioConfig.Set(SettingsSection, "XSchemaDropLabelSpace", value); }
        }

        /// <summary>
        /// Gets or sets the value of the horizontal controls distance from the dropping point when they are
        /// dragged into the designer from an XML schema.
        /// </summary>
        public static int XmlSchemaDropControlSpace
        {
            get { try { return StudioConfig.GetInt(SettingsSection, "XSchemaDropControlSpace") ?? Settings.Default.XSchemaDropControlSpace; } catch { return Settings.Default.XSchemaDropControlSpace; } }
            set { StudioConfig.Set(SettingsSection, "XSchemaDropControlSpace", value); }
        }

        /// <summary>
        /// Gets or sets the value of the default placement of the label when the element is
        /// dragged into the designer from an XML schema.
        /// </summary>
        public static LabelPlacement XmlSchemaDropDefaultLabelPlace
        {
            get { try { LabelPlacement placement; return Enum.TryParse(StudioConfig.GetString(SettingsSection, "XSchemaDropDefaultLabelPlace"), out placement) ? placement : Settings.Default.XSchemaDropDefaultLabelPlace; } catch { return Settings.Default.XSchemaDropDefaultLabelPlace; } }
            set { StudioConfig.Set(SettingsSection, "XSchemaDropDefaultLabelPlace", value); }
        }

        /// <summary>
        /// Gets or sets the value of the default label direction when the element is
        /// dragged into the design from an XML schema.
        /// </summary>
        public static DropDirection XmlSchemaDropDefaultDirection
        {
            get { try { DropDirection direction; return Enum.TryParse(StudioConfig.GetString(SettingsSection, "XSchemaDropDefaultDirection"), out direction) ? direction : Settings.Default.XSchemaDropDefaultDirection; } catch { return Settings.Default.XSchemaDropDefaultDirection; } }
            set { StudioConfig.Set(SettingsSection, "XSchemaDropDefaultDirection", value); }
        }

        /// <summary>
        /// Gets or sets the value of the default placement of the label when the DIV tag is dragged into the designer from an XML schema.
        /// </summary>
        public static LabelPlacementDiv XmlSchemaDropDefaultDivLabelPlace
        {
            get { try { LabelPlacementDiv placement; return Enum.TryParse(StudioConfig.GetString(SettingsSection, "XSchemaDropDefaultDivLabelPlace"), out placement) ? placement : Settings.Default.XSchemaDropDefaultDivLabelPlace; } catch { return Settings.Default.XSchemaDropDefaultDivLabelPlace; } }
            set { StudioConfig.Set(SettingsSection, "XSchemaDropDefaultDivLabelPlace", value); }
        }

        /// <summary>
        /// Gets or sets the default value of the automated DIV insertion for the label when the DIV tag is dragged into
        /// the designer from an XML schema.
        /// </summary>
        public static bool XmlSchemaDropDefaultDivLabelInDiv
        {
            get { try { return StudioConfig.GetBool(SettingsSection, "XSchemaDropDefaultDivLabelInDiv") == true; } catch { return Settings.Default.XSchemaDropDefaultDivLabelInDiv; } }
            set { StudioConfig.Set(SettingsSection, "XSchemaDropDefaultDivLabelInDiv", value); }
        }

        /// <summary>
        /// Gets or sets the default value of the automated DIV insertion for the control when the DIV tag is dragged into
        /// the designer from an XML schema.
        /// </summary>
        public static bool XmlSchemaDropDefaultDivControlInDiv
        {
            get { try { return StudioConfig.GetBool(SettingsSection, "XSchemaDropDefaultDivControlInDiv") == true; } catch { return Settings.Default.XSchemaDropDefaultDivControlInDiv; } }
            set { StudioConfig.Set(SettingsSection, "XSchemaDropDefaultDivControlInDiv", value); }
        }

        /// <summary>
        /// Gets or sets the default value of the double DIV insertion for both label and control DIV tags dragged into
        /// the designer from an XML schema.
        /// </summary>
        public static bool XmlSchemaDropDefaultDivBothInDiv
        {
            get { try { return StudioConfig.GetBool(SettingsSection, "XSchemaDropDefaultDivBothInDiv") == true; } catch { return Settings.Default.XSchemaDropDefaultDivBothInDiv; } }
            set { StudioConfig.Set(SettingsSection, "XSchemaDropDefaultDivBothInDiv", value); }
        }

        public static double GridSize
        {
            get
            {
                try
                {
                    if (!_sizeGrid.HasValue)
                    {
                        _sizeGrid = StudioConfig.GetDouble(SettingsSection, "FormGridSize", null);
                        if (!_sizeGrid.HasValue)
                            _sizeGrid = Settings.Default.FormGridSize;
                    }
                }
                catch { }
                return _sizeGrid.Value;
            }
            set { StudioConfig.Set(SettingsSection, "FormGridSize", value); _sizeGrid = value; }
        }

        public static LineStyle GridLineStyle
        {
            get
            {
                if (!_lineGrid.HasValue)
                {
                    try
                    {
                        var style = Settings.Default.FormGridLineStyle;
                        string sval = StudioConfig.GetString(SettingsSection, "FormGridLineStyle");
                        if (!string.IsNullOrEmpty(sval))
                            Enum.TryParse(sval, out style);
                        _lineGrid = style;
                        switch (style)
                        {
                            case LineStyle.Dot: _dashGrid = DashStyles.Dot; break;
                            case LineStyle.Dash: _dashGrid = DashStyles.Dash; break;
                            case LineStyle.DashDot: _dashGrid = DashStyles.DashDot; break;
                            case LineStyle.DashDotDot: _dashGrid = DashStyles.DashDotDot; break;
                            case LineStyle.Solid: _dashGrid = DashStyles.Solid; break;
                        }
                    }
                    catch { }
                }

                return _lineGrid.Value;
            }
            set { _lineGrid = null; _dashGrid = null; StudioConfig.Set(SettingsSection, "FormGridLineStyle", value); }  // both are read again from the setting
        }

        public static DashStyle GridDashStyle
        {
            get
            {
                if (_dashGrid == null)
                {
                    var sval = GridLineStyle;
                }

                return _dashGrid;
            }
        }

        public static Color GridColor
        {
            get
            {
                if (!_colorGrid.HasValue)
                {
                    try
                    {
                        var val = StudioConfig.GetString(SettingsSection, "FormGridColor");
                        if (val == null)
                            val = Settings.Default.FormGridColor;
                        if (val != null)
                            _colorGrid = (Color)ColorConverter.ConvertFromString(val);
                    }
                    catch { }
                }
                return _colorGrid.Value;
            }
            set { _colorGrid = value; StudioConfig.Set(SettingsSection, "FormGridColor", value); }
        }

        public static int GridSuperSquares
        {
            get
            {
                try { return StudioConfig.GetInt(SettingsSection, "FormGridSuperSquares") ?? Settings.Default.FormGridSuperSquares; }
                catch { }
                return Settings.Default.FormGridSuperSquares;
            }
            set { StudioConfig.Set(SettingsSection, "FormGridSuperSquares", value); }
        }

        public static Color GridSuperColor
        {
            get
            {
                if (!_colorSuperGrid.HasValue)
                {
                    try
                    {
                        var val = StudioConfig.GetString(SettingsSection, "FormGridSuperColor");
                        if (val == null)
                            val = Settings.Default.FormGridSuperColor;
                        if (val != null)
                            _colorSuperGrid = (Color)ColorConverter.ConvertFromString(val);
                    }
                    catch { }
                }
                return _colorSuperGrid.Value;
            }
            set { _colorSuperGrid = value; StudioConfig.Set(SettingsSection, "FormGridSuperColor", value); }
        }

        public static bool GridUseSupergrid
        {
            get
            {
                try { return StudioConfig.GetBool(SettingsSection, "FormGridUseSupergrid") ?? Settings.Default.FormGridUseSupergrid; }
                catch { }
                return Settings.Default.FormGridUseSupergrid;
            }
            set { StudioConfig.Set(SettingsSection, "FormGridUseSupergrid", value); }
        }

        public static double GridSnapProximity
        {
            get
            {
                try
                {
                    if (!_proximGrid.HasValue)
                    {
                        _proximGrid = StudioConfig.GetDouble(SettingsSection, "FormGridSnapProximity", null);
                        if (!_proximGrid.HasValue)
                            _proximGrid = Settings.Default.FormGridSnapProximity;
                    }
                }
                catch { }
                return _proximGrid.Value;
            }
            set { StudioConfig.Set(SettingsSection, "FormGridSnapProximity", value); _proximGrid = value; }
        }

        public static bool IsGridVisible
        {
            get { bool? val = StudioConfig.GetBool(SettingsSection, "FormIsGridVisible"); return val.HasValue ? val.Value : false; }
            set { StudioConfig.Set(SettingsSection, "FormIsGridVisible", value); }
        }

        #endregion

        #region Public methods

        public static void BeginUpdate()
        {
            StudioConfig.BeginUpdate();
        }

        public static void FinishUpdate()
        {
            StudioConfig.FinishUpdate();
        }

        #endregion
    }
}
