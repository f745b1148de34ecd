namespace Calrerix.Forms.Render.FormServer.Data
{
    public class UserResourceGroup : FSObject
    {
        public string Name { get; set; }
        public string Uid { get; set; }
    }
}
