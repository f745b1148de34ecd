/*
 * Dialog that collects the settings for placing XML schema roots on a form: label placement, drop
 * direction, the two spacings and one options entry per root node. The parameterless constructor
 * loads the XAML and publishes the two available control types as a window resource. The second
 * constructor then turns the given nodes into the list's item source, each entry starting with the
 * NDTextBox control type. Window_Loaded fills the controls from the stored FormsDesignerOptions
 * defaults, and OK writes the chosen values back there, while callers read the same choices
 * through the public properties.
 */
using System;
using System.Linq;
using System.Windows;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Options;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Interaction logic for DropSchemaOptionsWindow.xaml
    /// </summary>
    public partial class DropSchemaOptionsWindow : Window
    {
        /// <summary>
        /// Возвращает выбранное размещение меток элементов на форме.
        /// </summary>
        public Studio.Core.Designers.LabelPlacement LabelPlacement
        {
            // Casts the combo box selection directly, so the list must hold LabelPlacement values
            // and an item must be selected; Window_Loaded preselects the stored default.
            get { return (Studio.Core.Designers.LabelPlacement)cmbLblPlace.SelectedItem; }
        }

        /// <summary>
        /// Возвращает выбранное направление расположения функциональных элементов на форме.
        /// </summary>
        public Studio.Core.Designers.DropDirection DropDirection
        {
            get { return (Studio.Core.Designers.DropDirection)cmbDropDir.SelectedItem; }
        }

        /// <summary>
        /// Возвращает выбранные параметры корней схем данных для создания форм.
        /// </summary>
        public Studio.Core.Designers.DropSchemaNodeOptions[] NodesOptions
        {
            // Returns the array built by PrepareDropNodesItemsSource, so edits made through the
            // list act on these same option objects.
            get { return (Studio.Core.Designers.DropSchemaNodeOptions[])lstNodes.ItemsSource; }
        }

        /// <summary>
        /// Возвращает расстояние между функциональными элементами.
        /// </summary>
        public int SpaceBetweenControls
        {
            get { return numSpcCC.Value; }
        }

        /// <summary>
        /// Возвращает вертикальное расстояние между функциональными элементами или
        /// горизонтальное расстояние между метками элементов и функциональными
        /// элементами.
        /// </summary>
        public int SpaceBetweenLabelAndControl
        {
            get { return numSpcLC.Value; }
        }

        /// <summary>
        /// <see cref="DropSchemaOptionsWindow"/>.
        /// </summary>
        public DropSchemaOptionsWindow()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent, so the resource entry it assigns replaces any value
            // the XAML defined under that key.
            this.PrepareControlTypesSource();
        }

        /// <summary>
        /// <see cref="DropSchemaOptionsWindow"/>.
        /// </summary>
        /// <param name="nodes">Коллекция корневых узлов схем данных.</param>
        public DropSchemaOptionsWindow(System.Collections.Generic.IEnumerable<SchemaNode> nodes) :
            this()
        {
            this.PrepareDropNodesItemsSource(nodes);
        }

        private void PrepareControlTypesSource()
        {
            Type[] arr = new Type[] {
                typeof(Forms.Silverlight.Controls.NDTextBox),
                typeof(Forms.Silverlight.Controls.NDMaskedTextBox),
            };

            this.Resources["ControlTypeList"] = arr;
        }

        private void PrepareDropNodesItemsSource(System.Collections.Generic.IEnumerable<SchemaNode> nodes)
        {
            // The nodes are enumerated twice, once by Count and once by foreach, so the sequence
            // must yield the same items both times. A longer second pass throws
            // IndexOutOfRangeException, and a shorter one leaves null slots at the end of the
            // array.
            var t = new Studio.Core.Designers.DropSchemaNodeOptions[nodes.Count()];
            int i = 0;

            // заполнение
            foreach (SchemaNode node in nodes)
            {
                // Every node starts with NDTextBox, the first of the two types published in
                // ControlTypeList.
                t[i++] = new Studio.Core.Designers.DropSchemaNodeOptions(node,
                                                                         typeof(Forms.Silverlight.Controls.NDTextBox));
            }

            lstNodes.ItemsSource = t;
        }

        private void SaveOptions()
        {
            // Keep any added option assignment between BeginUpdate and FinishUpdate, as the four
            // existing ones are.
            FormsDesignerOptions.BeginUpdate();

            FormsDesignerOptions.XmlSchemaDropDefaultDirection = this.DropDirection;
            FormsDesignerOptions.XmlSchemaDropDefaultLabelPlace = this.LabelPlacement;
            FormsDesignerOptions.XmlSchemaDropControlSpace = this.SpaceBetweenControls;
            FormsDesignerOptions.XmlSchemaDropLabelSpace = this.SpaceBetweenLabelAndControl;

            FormsDesignerOptions.FinishUpdate();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            // Options are saved only here, so closing the dialog any other way leaves the stored
            // defaults unchanged.
            this.SaveOptions();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cmbDropDir.SelectedItem = FormsDesignerOptions.XmlSchemaDropDefaultDirection;
            cmbLblPlace.SelectedItem = FormsDesignerOptions.XmlSchemaDropDefaultLabelPlace;
            numSpcCC.Value = FormsDesignerOptions.XmlSchemaDropControlSpace;
            numSpcLC.Value = FormsDesignerOptions.XmlSchemaDropLabelSpace;
        }
    }
}
