namespace Calrerix.Forms.Render.FormServer.Data
{
    /// <summary>
    /// One source file sent to the Form Server compiler.
    /// </summary>
    public class SourceCodeInfo : FSObject
    {
        public string Code { get; set; }
        public string FileName { get; set; }
    }
}
