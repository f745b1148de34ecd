using System.Windows.Controls;

namespace Calrerix.Forms.Silverlight.Controls
{
    /// <summary>
    /// Button under an NDDataGrid that adds a row (shown when CanUserAddRow is set).
    /// </summary>
    public class NDDataGridAddButon : Button
    {
        private readonly NDDataGrid _owner;

        public NDDataGridAddButon(NDDataGrid owner)
        {
            _owner = owner;
        }

        protected override void OnClick()
        {
            base.OnClick();
            _owner.AddRow();
        }
    }

    /// <summary>
    /// Button under an NDDataGrid that deletes the selected rows (shown when CanUserDeleteRow is set).
    /// </summary>
    public class NDDataGridDeleteButon : Button
    {
        private readonly NDDataGrid _owner;

        public NDDataGridDeleteButon(NDDataGrid owner)
        {
            _owner = owner;
        }

        protected override void OnClick()
        {
            base.OnClick();
            _owner.DeleteSelectedRows();
        }
    }
}
