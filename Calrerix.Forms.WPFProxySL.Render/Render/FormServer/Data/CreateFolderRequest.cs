using System;

namespace Calrerix.Forms.Render.FormServer.Data
{
    internal class CreateFolderRequest : FSObject
    {
        public Guid? ParentUid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsSystem { get; set; }
    }
}
