/*
 * Dialog for choosing an existing target system from a combo box or typing a new name.
 * SelectedSystemTarget reads the choice back as one of three results: the selected item, a new
 * TargetSystem carrying only the typed name, or null. Its setter preselects by Uid or, when there
 * is no non-empty Uid, puts the name into the text. OK checks that a name was entered before
 * closing the dialog, and GetDefaultTargetSystemAsync hands out a fixed default entry with no Uid.
 */
using System.Windows;
using Calrerix.Studio.Core;
using Calrerix.Studio.Core.XmlSchema;

namespace Calrerix.XAML.Designer.Windows
{
    /// <summary>
    /// Interaction logic for SchemaTargetWindow.xaml
    /// </summary>
    public partial class SchemaTargetWindow : Window
    {
        /// <summary>
        /// Имя строки подключения по умолчанию.
        /// </summary>
        public const string DEFAULT_TARGETSYSTEM_NAME = "Default";
        /// <summary>
        /// A single shared instance: every call of GetDefaultTargetSystemAsync returns this same
        /// object.
        /// </summary>
        private static readonly TargetSystem DEFAULT_TARGETSYSTEM = new TargetSystem()
        {
            Name = DEFAULT_TARGETSYSTEM_NAME,
            Uid = null
        };

        /// <summary>
        /// <see cref="SchemaTargetWindow"/>.
        /// </summary>
        public SchemaTargetWindow()
        {
            this.InitializeComponent();
            cmbSystem.Focus();
        }

        /// <summary>
        /// Возвращает или задает выбранную целевую систему.
        /// </summary>
        public TargetSystem SelectedSystemTarget
        {
            get
            {
                if (cmbSystem.SelectedItem != null)
                {
                    var t = (TargetSystem)cmbSystem.SelectedItem;
                    // If the user edits the text after picking an item, the edit wins. Selecting
                    // "Main" and then typing "Main2" returns a new entry named "Main2" with no
                    // Uid.
                    if (t.Name != cmbSystem.Text)
                    {
                        // новая запись
                        return new TargetSystem() { Name = cmbSystem.Text };
                    }

                    return t;
                }
                else
                {
                    // With nothing selected, empty or whitespace-only text yields null.
                    if (!string.IsNullOrWhiteSpace(cmbSystem.Text))
                    {
                        // новая запись
                        return new TargetSystem() { Name = cmbSystem.Text };
                    }
                    // отмена
                    return null;
                }
            }
            set
            {
                // A null or empty Uid falls back to the name text; value itself must not be null.
                if (value.Uid.GetValueOrDefault() != System.Guid.Empty)
                {
                    cmbSystem.SelectedValue = value.Uid;   
                }
                else
                {
                    cmbSystem.Text = value.Name;
                }
            }
        }

        /// <summary>
        /// Возвращает описатель BaseData строки подключения по умолчанию.
        /// </summary>
        /// <returns>BaseData.</returns>
        public static async System.Threading.Tasks.Task<TargetSystem> GetDefaultTargetSystemAsync()
        {   
            // FromResult is already complete, so the await finishes synchronously.
            return await System.Threading.Tasks.Task.FromResult(DEFAULT_TARGETSYSTEM);
        }     

        private bool ValidateData()
        {
            MultiValidator validator = new MultiValidator();

            validator.CheckIsEmpty(this.cmbSystem.Text, "Name");

            if (validator.HasErrors)
            {
                validator.ShowErrors(this);
                return false;
            }

            return true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (this.ValidateData())
            {
                this.DialogResult = true;
            }
            else
            {
                // Assigning null leaves the dialog open so the name can be entered.
                this.DialogResult = null;
            }
        }
    }
}
