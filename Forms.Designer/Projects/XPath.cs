using System;
using Calrerix.Studio.Core.Exceptions;
using System.Xml;

namespace Calrerix.Studio.Projects
{
    /// <summary>
    /// XPath
    /// </summary>
    class XPath
    {
        /// <summary>
        /// Project namespace
        /// </summary>
        public const string ProjectNS = "http://www.calrerix-consulting.com/Studio/Project/v1.00";
        /// <summary>
        /// Prefix
        /// </summary>
        public const string Prefix = "pif";
        /// <summary>
        /// Root node
        /// </summary>
        public const string Root = "NDStudioProject";
        /// <summary>
        /// Project type node
        /// </summary>
        public const string ProjectType = "ProjectType";
        /// <summary>
        /// Project type path
        /// </summary>
        public const string PreProjectType = Prefix + ":" + ProjectType;
        /// <summary>
        /// Project prefix
        /// </summary>
        public const string PrefProject = Prefix + ":" + ProjectTagName;
        /// <summary>
        /// Project root tag name
        /// </summary>
        public const string ProjectTagName = "Project";
        /// <summary>
        /// Guid attribute
        /// </summary>
        public const string Guid = "GUID";
        /// <summary>
        /// Получить обязательный узел
        /// </summary>
        /// <param name="xParent">начало поиска</param>
        /// <param name="nodeXPath">путь поиска</param>
        /// <param name="xNM">помошник пространства имен</param>
        /// <returns>узел</returns>
        public static XmlNode GetNode(XmlNode xParent, string nodeXPath, XmlNamespaceManager xNM)
        {
            var nNode = xParent.SelectSingleNode(nodeXPath, xNM);
            if (nNode != null) return nNode;
            throw new ProjectFormatException(nodeXPath);
        }
        /// <summary>
        /// Получить обязательный атрибут
        /// </summary>
        /// <param name="xNode">экземпляр узла для поиска атрибута</param>
        /// <param name="attrName">имя атрибута</param>
        /// <returns>значение</returns>
        public static string GetAttr(XmlNode xNode, string attrName)
        {
            var nAttr = xNode.Attributes[attrName];
            if (nAttr != null) return nAttr.Value;

            throw new ProjectDefFormatException(string.Format("{0}@{1}", xNode.Name, attrName));
        }
    }
}
