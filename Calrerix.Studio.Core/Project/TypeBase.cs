/*
 * Describes a type with an identifier, name, description, icon, file extension and file filter.
 * All are exposed read-only and set by derived classes through the protected fields.
 */
using System;
using System.Windows.Media;

namespace Calrerix.Studio.Core.Project
{
    public class TypeBase
    {
        public TypeBase()
        {
        }

        /// <summary>
        /// Resets the identifier to Guid.Empty and every other field to null. It is virtual, so
        /// derived types can clear their own data too.
        /// </summary>
        public virtual void Clear()
        {
            _Guid = Guid.Empty;
            _Name = null;
            _Description = null;
            _Icon = null;

            _fileFilter = null;
            _fileExtension = null;
        }

        public Guid Uid
        {
            get { return _Guid; }
        }

        public string Name
        {
            get { return _Name; }
        }

        public string Description
        {
            get { return _Description; }
        }

        public string FileExtension
        {
            get
            {
                return _fileExtension;
            }
        }

        public string FileFilter
        {
            get
            {
                return _fileFilter;
            }
        }

        public ImageSource Icon
        {
            get { return _Icon; }
        }

        protected Guid _Guid;
        protected string _Name;
        protected string _Description;
        protected ImageSource _Icon;

        protected string _fileExtension;
        protected string _fileFilter;
    }
}
