namespace Calrerix.Controls.Design
{
    /// <summary>
    /// Represents a design aware control which needs to receive DesignerDropCreated callback after
    /// the dragging has completed and control is being set visible in RenderHandle
    /// </summary>
    public interface IDesignNeedInitControl
    {
        void DesignerDropCreated();
    }
}
