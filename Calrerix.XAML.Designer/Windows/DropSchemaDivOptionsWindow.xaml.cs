using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Calrerix.Forms.Silverlight.Controls;
using Calrerix.Studio.Core.Designers;
using Calrerix.Studio.Core.XmlSchema;
using Calrerix.XAML.Designer.Options;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Interaction logic for DropSchemaDivOptionsWindow.xaml
    /// </summary>
    public partial class DropSchemaDivOptionsWindow : Window
    {
        /// <summary>
        /// Получает выбранное в диалоге размещение метки относительно элемента
        /// </summary>
        public LabelPlacementDiv LabelPlacement
        {
            get { return (LabelPlacementDiv)cmbLblPlace.SelectedValue; }
        }

        /// <summary>
        /// Получает выбранные для узлов параметры вставки элементов (метки или поля данных - группы)
        /// </summary>
        public DropSchemaNodeOptions[] NodesOptions
        {
            get { return (DropSchemaNodeOptions[])lstNodes.ItemsSource; }
        }

        /// <summary>
        /// Получает признак: помещать ли метку внутрь блока
        /// </summary>
        public bool LabelsInDiv { get { return chkLblInDiv.IsChecked == true; } }

        /// <summary>
        /// Получает признак: помещать ли поле данных внутрь блока
        /// </summary>
        public bool ControlsInDiv { get { return chkCtrlInDiv.IsChecked == true; } }

        /// <summary>
        /// Получает признак: помещать ли метку и поле данных внутрь блока (один блок в существующем/выбранном дивизионе)
        /// </summary>
        public bool AllInDiv { get { return chkAllInDiv.IsChecked == true; } }

        /// <summary>
        /// Создает экземпляр окна
        /// </summary>
        public DropSchemaDivOptionsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Создает экземпляр окна
        /// </summary>
        public DropSchemaDivOptionsWindow(IEnumerable<SchemaNode> nodes)
            : this()
        {
            PrepareDropNodesItemsSource(nodes);
        }

        private void PrepareDropNodesItemsSource(IEnumerable<SchemaNode> nodes)
        {
            DropSchemaNodeOptions[] itemsSource = new DropSchemaNodeOptions[nodes.Count()];
            int i = 0;
            foreach (SchemaNode n in nodes)
            {
                itemsSource[i++] = new DropSchemaNodeOptions(n, typeof(NDTextBox));
            }
            lstNodes.ItemsSource = itemsSource;
        }

        private void SaveOptions()
        {
            FormsDesignerOptions.BeginUpdate();
            FormsDesignerOptions.XmlSchemaDropDefaultDivLabelPlace = this.LabelPlacement;
            FormsDesignerOptions.XmlSchemaDropDefaultDivBothInDiv = this.AllInDiv;
            FormsDesignerOptions.XmlSchemaDropDefaultDivControlInDiv = this.ControlsInDiv;
            FormsDesignerOptions.XmlSchemaDropDefaultDivLabelInDiv = this.LabelsInDiv;
            FormsDesignerOptions.FinishUpdate();
        }

        #region Event handlers

        /// <summary>
        /// ОК
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;

            SaveOptions();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            cmbLblPlace.SelectedValue = FormsDesignerOptions.XmlSchemaDropDefaultDivLabelPlace;
            chkAllInDiv.IsChecked = FormsDesignerOptions.XmlSchemaDropDefaultDivBothInDiv;
            chkCtrlInDiv.IsChecked = FormsDesignerOptions.XmlSchemaDropDefaultDivControlInDiv;
            chkLblInDiv.IsChecked = FormsDesignerOptions.XmlSchemaDropDefaultDivLabelInDiv;
        }

        #endregion
    }
}
