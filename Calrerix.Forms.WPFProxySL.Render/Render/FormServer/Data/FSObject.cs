/*
 * Base for data objects bound to the view: it raises property-change notices and gives derived
 * types Guid parsing helpers. Its conversion methods only throw NotSupportedException, so each
 * derived class supplies its own versions by hiding them.
 */
using System;

namespace Calrerix.Forms.Render.FormServer.Data
{
    /// <summary>
    /// Provides WCF support, only for DesignService objects.
    /// REST use new classes for REST support.
    /// </summary>
    public abstract class FSObject : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Converter from WCF objects.
        /// </summary>
        internal static FSObject FromWcf(object wcfObject)
        {
            throw new NotSupportedException("FSObject derived classes must implement own FromWcf() method!");
        }

        internal static object FromRest(object restObject)
        {
            throw new NotSupportedException("FSObject derived classes must implement own FromRest() method!");
        }

        /// <summary>
        /// Converter to WCF objects. All derived classes must implement.
        /// </summary>
        internal object ToWcf()
        {
            // Not virtual, so a call through an FSObject reference runs this body and throws even
            // when the derived type declares its own ToWcf.
            throw new NotSupportedException("FSObject derived classes must implement new ToWcf() method!");
        }

        internal object ToRest()
        {
            throw new NotSupportedException("FSObject derived classes must implement new ToRest() method!");
        }

        /// <summary>
        /// INotify property changed implementation.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected static Guid? ParseNullUid(string uid)
        {
            Guid guid;
            if (!Guid.TryParse(uid, out guid))
                return null;
            return guid;
        }

        /// <summary>
        /// Unlike ParseNullUid, a null or malformed string such as "abc" becomes Guid.Empty, so
        /// callers cannot tell it from a real empty id.
        /// </summary>
        protected static Guid ParseUid(string uid)
        {
            Guid guid;
            if (!Guid.TryParse(uid, out guid))
                return Guid.Empty;
            return guid;
        }

        protected void RaisePropertyChanged(string propName)
        {
            // The handler is read once, so with no subscribers nothing is raised.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

    }
}
