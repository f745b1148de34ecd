/*
 * Declares delegate signatures for render callbacks and events: success and error callbacks for a
 * web-service submission, handlers for validation, page, culture and data events, and a
 * session-data change notice with its action kind.
 */
using System;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Windows.Controls;
using Calrerix.Forms.Silverlight.Render.FSRuntimeService;
using System.Security.Cryptography.X509Certificates;

namespace Calrerix.Forms.Silverlight.Render.Interfaces
{
	#region Delegates

	/// <summary>
	/// A reply arrives as an XDocument, while a failure arrives only as the Exception on the
	/// separate error delegate.
	/// </summary>
	public delegate void SubmitToGGWebServiceCallback(XDocument xResponse);
	public delegate void SubmitToGGWebServiceErrorCallback(Exception ex);

	public delegate void FormValidationEventHandler(object sender, FormValidationEventArgs e);
	public delegate void ControlValidationEventHandler(object sender, ControlValidationEventArgs e);
	public delegate void FormPageChangedEventHandler(object sender, FormPageChangedEventArgs e);
	public delegate void FormPageChangingEventHandler(object sender, FormPageChangingEventArgs e);
	public delegate void FormCultureEventHandler(object sender, FormCultureEventArgs e);
	public delegate void FormDataEventHandler(object sender, FormDataEventArgs e); 
	public delegate void FormDataTransformEventHandler(object sender, FormDataTransformEventArgs e);

	/// <summary>
	/// Without explicit values, Add, Remove and Change are 0, 1 and 2 by declaration order.
	/// </summary>
	public enum SessionDataAction { Add, Remove, Change };
	public delegate void SessionDataChangedEventHandler(object sender, SessionDataChangedEventArgs e);

	#endregion
}
