/*
 * The views of one form that a publish/save window sends to the form server one after another,
 * as the window's data context shows them (FormName, Views). A worker thread takes the views with
 * Next and reports each done one with Step; Finish closes the run.
 */
using System.Collections.Generic;
using System.Threading;

namespace Calrerix.XAML.Designer.Data
{
	public class PublishSaveContext
	{
		private const string TextWaiting = "Waiting...";
		private const string TextCanceled = "Canceled";

		/// <summary>
		/// Index of the next view Next hands out.
		/// </summary>
		private int _next;

		/// <summary>
		/// Number of views sent to the server.
		/// </summary>
		private int _done;

		public string FormName { get; }

		public IList<PublishSaveViewItem> Views { get; }

		public int Count => Views.Count;

		public PublishSaveContext(IList<PublishSaveViewItem> views, string formName)
		{
			Views = views ?? new List<PublishSaveViewItem>();
			FormName = formName;
		}

		/// <summary>
		/// Starts a run: every view gets a new result and waits to be taken.
		/// </summary>
		public void Reset()
		{
			_next = 0;
			_done = 0;
			foreach (PublishSaveViewItem view in Views)
				view.Result = new UploadResult { Text = TextWaiting };
		}

		/// <summary>
		/// Takes the next view; safe to call from a worker thread.
		/// </summary>
		/// <returns>The view, or null when every view has been taken.</returns>
		public PublishSaveViewItem Next()
		{
			int index = Interlocked.Increment(ref _next) - 1;
			return index < Views.Count ? Views[index] : null;
		}

		/// <summary>
		/// Counts views sent to the server.
		/// </summary>
		/// <param name="count">Number of views just sent.</param>
		public void Step(int count)
		{
			Interlocked.Add(ref _done, count);
		}

		/// <summary>
		/// Ends the run. After a cancel (-1) the views that were never sent show "Canceled".
		/// </summary>
		/// <param name="errors">Number of failed views, or -1 when the run was canceled.</param>
		public void Finish(int errors)
		{
			if (errors != -1)
				return;

			foreach (PublishSaveViewItem view in Views)
			{
				if (view.Result != null && view.Result.Text == TextWaiting)
					view.Result.Text = TextCanceled;
			}
		}
	}
}
