using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Calrerix.XAML.Designer.Editors.Adorners
{
	/// <summary>
	/// The info used by Adorners.
	/// </summary>
	public partial class AdornerInfo : Grid
	{
		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="AdornerInfo"/> class.
		/// </summary>
		public AdornerInfo()
		{
			InitializeComponent();
		}

		#endregion ctor

		#region methods

		/// <summary>
		/// Sets the info text.
		/// </summary>
		/// <param name="textInfo">The text info.</param>
		public void SetInfoText(IEnumerable<string> textInfo)
		{
			panelInfoLines.Inlines.Clear();

			if (textInfo != null && textInfo.Count() > 0)
			{
				foreach (string text in textInfo)
				{
					if (panelInfoLines.Inlines.Count > 0)
					{
						// Add a separator.
						AddTextRun(", ");
					}

					AddTextRun(text);
				}
			}
		}

		/// <summary>
		/// Adds the text run.
		/// </summary>
		/// <param name="text">The text.</param>
		private void AddTextRun(string text)
		{
			Run run = new Run { Text = text };
			panelInfoLines.Inlines.Add(run);
		}

		#endregion methods
	}
}
