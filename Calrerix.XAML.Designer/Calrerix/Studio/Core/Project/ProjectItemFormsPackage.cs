using System.Windows.Media;
using System.Xml;

namespace Calrerix.Studio.Core.Project
{
    /// <summary>
    /// Класс папки
    /// </summary>
    public class ProjectItemFormsPackage : ProjectItemBase, IProjectTreeItem
    {
        private ImageSource _iconAlt; // значок если папка свернута

        internal const string ELEMENTNAME_PACKAGE = "FormsPackage";

        static ProjectItemFormsPackage()
        {
            ImageCache.Load("Calrerix.XAML.Designer;component/Project/Tree/Images/xprjPkg.png", "xprjPkg"); // закрыта
            ImageCache.Load("Calrerix.XAML.Designer;component/Project/Tree/Images/xprjPkgOpen.png", "xprjPkgOpen"); // открыта
        }

        /// <summary>
        /// Конструктор папки
        /// </summary>
        /// <param name="projectType">Тип проекта плагина, владельца этого объекта</param>
        /// <param name="parent">Родительский объект папки, или null</param>
        /// <param name="text">Текст/название папки</param>
        public ProjectItemFormsPackage(ProjectType projectType, ProjectItemBase parent, DocumentType docType, string text)
            : base(projectType, docType, parent)
        {
            _iconAlt = ImageCache.Get("xprjPkgOpen");
            Icon = ImageCache.Get("xprjPkg");
            _Text = text;
            EvaluateItemName();
        }

        /// <summary>
        /// Полный путь и имя папки
        /// Для папки будет таким же как и FullPath
        /// </summary>
        public override string Path
        {
            get
            {
                return System.IO.Path.Combine(ParentItem.Path, Name);
            }
        }

        /// <summary>
        /// Полный путь и имя папки
        /// Для папки будет таким же как и Path
        /// </summary>
        public override string FullPath
        {
            get
            {
                return this.Path;
            }
        }

        /// <summary>
        /// Поменялся ли объект или есть ли у него элементы, которые меняются
        /// </summary>
        public override bool IsModified
        {
            get { return _isModified || IsChildModified; }
            set { base.IsModified = value; }
        }

        /// <summary>
        /// Значок координатора
        /// </summary>
        public override ImageSource Icon
        {
            get
            {
                if (IsIconAlt)
                {
                    return _iconAlt;
                }
                else
                {
                    return base.Icon;
                }
            }
            set { base.Icon = value; }
        }

        /// <summary>
        /// Значок координатора
        /// </summary>
        protected virtual ImageSource IconAlt
        {
            get { return _iconAlt; }
            set { _iconAlt = value; }
        }

        /// <summary>
        /// Записывает объект в узел Xml-документа
        /// </summary>
        /// <param name="xParent">Узел, в котором надо создать</param>
        /// <param name="nodeName">Имя создаваемого узла (если null, то отдельный CDATA)</param>
        /// <returns>Узел нового документа</returns>
        public override XmlNode Write(XmlNode xParent, string nodeName)
        {
            return base.Write(xParent, ELEMENTNAME_PACKAGE);
        }
    }
}
