/*
 * Provides a designer-side control whose dependency properties hold signing and encryption
 * settings, and converts them to and from an NDSigner element that carries the same settings as
 * plain strings. CreateSerializedObject writes only the values that the chosen signature and
 * encryption formats use and blanks the rest. ConfigureFromLoad parses the strings back and falls
 * back to default enum values when parsing fails. The control can also shrink to a small square
 * and restore itself, and it keeps its own private name table. GridLengthAnimation interpolates
 * grid lengths in pixels, and NDSignerExt mirrors the NDSigner settings as XML attributes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using Calrerix.Controls.Design;
using Calrerix.Forms.Silverlight.Controls.Properties;
using Calrerix.Studio.Core;
using Microsoft.Win32;
using System.Xml.Linq;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// Interaction logic for NDSignerDesign.xaml
    /// </summary>
    public partial class NDSignerDesign : UserControl, IDesignCustomControl, IDesignerComponent, IMinimizableCustomControl, INameScope
    {
        public NDSignerDesign()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With these defaults the component neither signs nor encrypts; the algorithm and
        /// timestamp defaults are written out only when a signature format that uses them is
        /// chosen.
        /// </summary>
        public static readonly DependencyProperty SignatureFormatProperty =
            DependencyProperty.Register("SignatureFormat", typeof(ESignatureFormat), typeof(NDSignerDesign), new PropertyMetadata(ESignatureFormat.nosign));
        public static readonly DependencyProperty XadesFormatProperty =
            DependencyProperty.Register("XadesFormat", typeof(EXadesSignatureType), typeof(NDSignerDesign), new PropertyMetadata(EXadesSignatureType.xades_ebe));
        public static readonly DependencyProperty EncryptionFormatProperty =
            DependencyProperty.Register("EncryptionFormat", typeof(EEncryptionFormat), typeof(NDSignerDesign), new PropertyMetadata(EEncryptionFormat.noenc));
        public static readonly DependencyProperty SignatureAlgorithmProperty =
            DependencyProperty.Register("SignatureAlgorithm", typeof(string), typeof(NDSignerDesign), new PropertyMetadata("http://www.w3.org/2000/09/xmldsig#rsa-sha1"));
        public static readonly DependencyProperty DigestAlgorithmProperty =
            DependencyProperty.Register("DigestAlgorithm", typeof(string), typeof(NDSignerDesign), new PropertyMetadata("http://www.w3.org/2000/09/xmldsig#sha1"));
        /// <summary>
        /// Holds a public key as XML text, filled by the certificate picker or by loading; it is
        /// null until one of those sets it.
        /// </summary>
        public static readonly DependencyProperty EncryptionKeyProperty =
            DependencyProperty.Register("EncryptionKey", typeof(string), typeof(NDSignerDesign), new PropertyMetadata(null));
        public static readonly DependencyProperty TSAServerUrlProperty =
            DependencyProperty.Register("TSAServerUrl", typeof(string), typeof(NDSignerDesign), new PropertyMetadata("http://timestamp.globalsign.com/scripts/timstamp.dll"));

        /// <summary>
        /// These wrappers only forward to the dependency properties, so values set through bindings
        /// or styles reach the same storage with no extra logic.
        /// </summary>
        public ESignatureFormat SignatureFormat { get { return (ESignatureFormat)GetValue(SignatureFormatProperty); } set { SetValue(SignatureFormatProperty, value); } }
        public EXadesSignatureType XadesFormat { get { return (EXadesSignatureType)GetValue(XadesFormatProperty); } set { SetValue(XadesFormatProperty, value); } }
        public EEncryptionFormat EncryptionFormat { get { return (EEncryptionFormat)GetValue(EncryptionFormatProperty); } set { SetValue(EncryptionFormatProperty, value); } }
        public string SignatureAlgorithm { get { return (string)GetValue(SignatureAlgorithmProperty); } set { SetValue(SignatureAlgorithmProperty, value); } }
        public string DigestAlgorithm { get { return (string)GetValue(DigestAlgorithmProperty); } set { SetValue(DigestAlgorithmProperty, value); } }
        public string EncryptionKey { get { return (string)GetValue(EncryptionKeyProperty); } set { SetValue(EncryptionKeyProperty, value); } }
        public string TSAServerUrl { get { return (string)GetValue(TSAServerUrlProperty); } set { SetValue(TSAServerUrlProperty, value); } }

        /// <summary>
        /// Lets the user pick a certificate file and stores only its public key in EncryptionKey,
        /// exported as XML without private parameters.
        /// </summary>
        private void btnSelectEncKey_Click(object sender, RoutedEventArgs e)
        {
            var dlgSaveCert = new OpenFileDialog();
            dlgSaveCert.AddExtension = true;
            dlgSaveCert.DefaultExt = "cer;crt";

            // ShowDialog returns a nullable bool, and cancelling yields false, which leaves the
            // key untouched.
            if (dlgSaveCert.ShowDialog().Value)
            {

                // A file that can't be read as a certificate, or whose key can't be exported, is
                // reported in a message box, and EncryptionKey keeps its previous value.
                try
                {
                    var cert = new X509Certificate2(dlgSaveCert.FileName);
                    EncryptionKey = cert.PublicKey.Key.ToXmlString(false);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Unable to load encryption key from given file. {0}", ex.Message), "Certificate error");
                }
            }
        }

        #region IDesignerComponent Serialization Members
        /// <summary>
        /// Builds the proxy element that is persisted in place of this control, turning each enum
        /// setting into its name.
        /// </summary>
        public FrameworkElement CreateSerializedObject()
        {
            var ret = new NDSigner();

            ret.Name = Name;
            ret.SignatureFormat = SignatureFormat.ToString();

            // xmldsig carries only the two algorithm identifiers; in this branch XadesFormat and
            // TSAServerUrl stay unset (null) on the proxy.
            if (SignatureFormat == ESignatureFormat.xmldsig)
            {
                ret.SignatureAlgorithm = SignatureAlgorithm;
                ret.DigestAlgorithm = DigestAlgorithm;
            }
            else if (SignatureFormat == ESignatureFormat.xades)
            {
                // Enum names use underscores where the stored form uses hyphens, e.g. xades_ebe is
                // written as "xades-ebe"; ConfigureFromLoad swaps them back.
                ret.XadesFormat = XadesFormat.ToString().Replace('_', '-');
                ret.TSAServerUrl = TSAServerUrl;
                ret.SignatureAlgorithm = SignatureAlgorithm;
                ret.DigestAlgorithm = DigestAlgorithm;
            }
            else
            {
                // Any other format, such as nosign, blanks every signature field so that values
                // from an earlier choice are not written out.
                ret.XadesFormat = "";
                ret.TSAServerUrl = "";
                ret.SignatureAlgorithm = "";
                ret.DigestAlgorithm = "";
            }
            ret.EncryptionFormat = EncryptionFormat.ToString();

            // The key is written only when some encryption is chosen; with noenc it is stored as
            // an empty string.
            if (EncryptionFormat != EEncryptionFormat.noenc)
            {
                ret.EncryptionKey = this.EncryptionKey;
            }
            else
            {
                ret.EncryptionKey = "";
            }

            return ret;
        }
        public void ConfigureForSave(FrameworkElement serializedObject) { }

        /// <summary>
        /// Restores this control from a loaded proxy; anything other than an NDSigner is rejected
        /// with a FormatException that names both types.
        /// </summary>
        public void ConfigureFromLoad(FrameworkElement loadedObject)
        {
            var ns = loadedObject as NDSigner;
            if (ns == null)
            {
                throw new FormatException(string.Format(Properties.Resources.ErrCustomDeconf, typeof(NDSigner).Name, loadedObject.GetType()));
            }

            this.Name = ns.Name;

            ESignatureFormat formatEnum;
            // A name that doesn't parse falls back to the property default, e.g. an empty
            // SignatureFormat becomes nosign.
            this.SignatureFormat = Enum.TryParse(ns.SignatureFormat, out formatEnum) ? formatEnum : ESignatureFormat.nosign;
            EXadesSignatureType xadesEnum;
            // A null XadesFormat passes null to TryParse, which fails, so the default xades_ebe is
            // used; "xades-ebe" parses to xades_ebe after the hyphen swap.
            this.XadesFormat = Enum.TryParse(ns.XadesFormat?.Replace('-', '_'), out xadesEnum) ? xadesEnum : EXadesSignatureType.xades_ebe;
            // String settings are copied as stored, so the blanks written for unused formats come
            // back as empty strings rather than the registered defaults.
            this.SignatureAlgorithm = ns.SignatureAlgorithm;
            this.DigestAlgorithm = ns.DigestAlgorithm;

            EEncryptionFormat encEnum;
            this.EncryptionFormat = Enum.TryParse(ns.EncryptionFormat, out encEnum) ? encEnum : EEncryptionFormat.noenc;
            this.EncryptionKey = ns.EncryptionKey;
            this.TSAServerUrl = ns.TSAServerUrl;
        }

        #endregion

        public void InitDesign(IDesignFormContainer formContainer) { }

        public void Undo(object actionKey, object[] undoData) { }
        public void Redo(object actionKey, object[] redoData) { }
        #region IDesignCustomControl Members
        #region Minimize

        /// <summary>
        /// Minimizing is always allowed.
        /// </summary>
        public bool CanMinimize { get { return true; } }

        /// <summary>
        /// Edge length, in device-independent pixels, of the square the control shrinks to when
        /// minimized.
        /// </summary>
        private const double mMinimizeSize = 10.0;
        /// <summary>
        /// Changes go through OnIsMinimizeChanged, so setting IsMinimized is what actually resizes
        /// the control.
        /// </summary>
        private static DependencyProperty IsMinimizedProperty = DependencyProperty.Register("IsMinimized", typeof(bool), typeof(NDSignerDesign), new PropertyMetadata(false, OnIsMinimizeChanged));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsMinimized
        {
            get { return (bool)GetValue(IsMinimizedProperty); }
            set { SetValue(IsMinimizedProperty, value); }
        }

        private static void OnIsMinimizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as NDSignerDesign;
            control.ToggleMinimized();
        }

        /// <summary>
        /// Size and size limits captured when minimizing and put back when restoring.
        /// </summary>
        Size _lastSize;
        Size _lastMinSize;
        Size _lastMaxSize;
        /// <summary>
        /// Minimizing saves the current actual size and the min/max limits, then pins all of them
        /// to mMinimizeSize; restoring puts the saved values back. While the control is not loaded,
        /// nothing changes and no event is raised.
        /// </summary>
        private void ToggleMinimized()
        {
            if (this.IsLoaded)
            {
                if (this.IsMinimized)
                {
                    // ActualWidth and ActualHeight are saved rather than Width and Height, so
                    // after a restore the control has an explicit size even if it was sized
                    // automatically before.
                    _lastSize = new Size(ActualWidth, this.ActualHeight);

                    _lastMinSize = new Size(this.MinWidth, this.MinHeight);
                    _lastMaxSize = new Size(this.MaxWidth, this.MaxHeight);

                    this.MinWidth = mMinimizeSize;
                    this.MinHeight = mMinimizeSize;
                    this.MaxWidth = mMinimizeSize;
                    this.MaxHeight = mMinimizeSize;
                    this.Width = mMinimizeSize;
                    this.Height = mMinimizeSize;
                }
                else
                {
                    this.MaxWidth = _lastMaxSize.Width;
                    this.MaxHeight = _lastMaxSize.Height;
                    this.Width = _lastSize.Width;
                    this.Height = _lastSize.Height;
                    this.MinWidth = _lastMinSize.Width;
                    this.MinHeight = _lastMinSize.Height;
                }
                // Listeners are notified only after the new size has been applied.
                if (IsMinimizedChanged != null)
                {
                    IsMinimizedChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsMinimizedChanged;

        #endregion

        /// <summary>
        /// Hidden from designer serialization; InitComponent sets it, and it is not persisted.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FrameworkElement VirtualParent { get; private set; }

        private IParentTabDocument _parentDoc;
        /// <summary>
        /// Records the virtual parent, exposed through VirtualParent, and the tab document passed
        /// in.
        /// </summary>
        public void InitComponent(FrameworkElement virtualParent, IParentTabDocument tabDoc)
        {
            this.VirtualParent = virtualParent;
            _parentDoc = tabDoc;
        }
        #endregion

        /// <summary>
        /// Private name table behind the explicit INameScope members; it is a dictionary of this
        /// control's own.
        /// </summary>
        private Dictionary<string, object> _nameScope = new Dictionary<string, object>();

        object INameScope.FindName(string name)
        {
            object obj = null;
            // An unknown name leaves obj null, so FindName returns null rather than throwing.
            _nameScope.TryGetValue(name, out obj);
            return obj;
        }

        void INameScope.RegisterName(string name, object scopedElement)
        {
            // Registering a name that already exists replaces its element instead of failing.
            _nameScope[name] = scopedElement;
        }

        void INameScope.UnregisterName(string name)
        {
            // Removing a name that isn't registered does nothing.
            _nameScope.Remove(name);
        }
    }

    /// <summary>
    /// Animating transition of row heights in grid
    /// </summary>
    public class GridLengthAnimation: AnimationTimeline
    {
        /// <summary>
        /// From and To are registered without metadata, so an unset value is the default
        /// GridLength, whose unit type is Auto.
        /// </summary>
        static GridLengthAnimation()
        {
            FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
            ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));
        }

        /// <summary>
        /// Restricts this timeline to GridLength targets, such as row heights.
        /// </summary>
        public override Type TargetPropertyType => typeof(GridLength);

        /// <summary>
        /// Freezable cloning creates its copies through this factory.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public static readonly DependencyProperty FromProperty;

        public GridLength From
        {
            get => (GridLength)GetValue(FromProperty);
            set => SetValue(FromProperty, value);
        }

        public static readonly DependencyProperty ToProperty;
        public GridLength To
        {
            get => (GridLength)GetValue(ToProperty);
            set => SetValue(ToProperty, value);
        }

        /// <summary>
        /// Interpolates linearly between From and To using the clock's progress and always returns
        /// a pixel length; the unit type of From and To is ignored, so star values are treated as
        /// pixel counts.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            double fromVal;
            double toVal;

            // An Auto From means the animation starts from the property's current value, passed in
            // as defaultOriginValue.
            if (((GridLength)GetValue(FromProperty)).IsAuto)
            {
                fromVal = ((GridLength)defaultOriginValue).Value;
            }
            else
            {
                fromVal = ((GridLength)GetValue(FromProperty)).Value;
            }

            // Likewise, an Auto To falls back to defaultDestinationValue.
            if (((GridLength)GetValue(ToProperty)).IsAuto)
            {
                toVal = ((GridLength)defaultDestinationValue).Value;
            }
            else
            {
                toVal = ((GridLength)GetValue(ToProperty)).Value;
            }

            // Both branches give the same straight-line value: From 100, To 300 at progress 0.25
            // gives 0.25*200+100 = 150, and From 300, To 100 gives 0.75*200+100 = 250.
            if (fromVal > toVal)
                return new GridLength((1 - animationClock.CurrentProgress.Value) * (fromVal - toVal) + toVal, GridUnitType.Pixel);
            else
                return new GridLength(animationClock.CurrentProgress.Value * (toVal - fromVal) + fromVal, GridUnitType.Pixel);
        }
    }

    #region NDSigner component serialization proxy

    /// <summary>
    /// Mirrors NDSigner's settings as XML attributes under an NDSigner root element, so
    /// XmlSerializer can read and write the same data.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "NDSigner", Namespace = "clr-namespace:Calrerix.Forms.Silverlight.Render;assembly=Calrerix.Forms.Silverlight.Render")]
    public class NDSignerExt
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name;

        [XmlAttribute(AttributeName = "SignatureFormat")]
        public string SignatureFormat;
        [XmlAttribute(AttributeName = "XadesFormat")]
        public string XadesFormat;
        [XmlAttribute(AttributeName = "EncryptionFormat")]
        public string EncryptionFormat;

        [XmlAttribute(AttributeName = "SignatureAlgorithm")]
        public string SignatureAlgorithm;
        [XmlAttribute(AttributeName = "DigestAlgorithm")]
        public string DigestAlgorithm;

        [XmlAttribute(AttributeName = "EncryptionKey")]
        public string EncryptionKey;
        [XmlAttribute(AttributeName = "TSAServerUrl")]
        public string TSAServerUrl;
    }

    /// <summary>
    /// Makeshift serialization proxy class to avoid dependencies beetween Controls and Render library
    /// </summary>
    public class NDSigner:FrameworkElement
    {
        /// <summary>
        /// Every setting is a string, so this element needs none of the designer's enum types; Name
        /// comes from FrameworkElement.
        /// </summary>
        public string SignatureFormat { get; set; }
        public string XadesFormat { get; set; }
        public string EncryptionFormat { get; set; }
        public string SignatureAlgorithm { get; set; }
        public string DigestAlgorithm { get; set; }
        public string EncryptionKey { get; set; }
        public string TSAServerUrl { get; set; }
    }
    #endregion
}
