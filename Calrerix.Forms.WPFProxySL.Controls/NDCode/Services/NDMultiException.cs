namespace Calrerix.Forms.Silverlight.Controls.NDCode.Services
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.ServiceModel.Description;
  using Calrerix.Studio.Core.Exceptions;

  /// <summary>
  /// The errors (and warnings) the service contract generator reported, one inner exception each.
  /// </summary>
  public class NDMultiException : MultiException
  {
    public NDMultiException(IEnumerable<MetadataConversionError> errors)
      : base(errors.Select(e => new Exception((e.IsWarning ? "Warning: " : "Error: ") + e.Message)).ToList())
    {
    }
  }
}
