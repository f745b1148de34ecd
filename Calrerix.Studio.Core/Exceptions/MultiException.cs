/*
 * Carries several errors that were collected instead of stopping at the first one (e.g. schema
 * mappings that failed while a form loaded). The message says only that there are errors; the
 * errors themselves are in InnerExceptions, in the order given.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Calrerix.Studio.Core.Exceptions
{
    /// <summary>
    /// A set of errors reported together.
    /// </summary>
    public class MultiException : Exception
    {
        private readonly ReadOnlyCollection<Exception> _innerExceptions;

        /// <summary>
        /// Initializes a new instance of the MultiException class.
        /// </summary>
        /// <param name="innerExceptions">The errors to report.</param>
        public MultiException(IList<Exception> innerExceptions)
            : base("One or more errors occurred.")
        {
            _innerExceptions = new ReadOnlyCollection<Exception>(new List<Exception>(innerExceptions));
        }

        /// <summary>
        /// Gets the errors reported by this exception.
        /// </summary>
        public ReadOnlyCollection<Exception> InnerExceptions
        {
            get { return _innerExceptions; }
        }
    }
}
