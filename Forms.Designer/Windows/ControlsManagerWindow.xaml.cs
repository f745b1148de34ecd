/*
 * Dialog that keeps a modified flag and mirrors it in the title bar as a trailing " *" marker.
 */
using System.Windows;

namespace Calrerix.Studio.Windows
{
  /// <summary>
  /// Interaction logic for ControlsManagerWindow.xaml
  /// </summary>
  public partial class ControlsManagerWindow : Window
  {
    ///<summary>
    /// Zdali doslo k nejake zmene
    ///</summary>
    bool _isModified;


    ///<summary>
    /// Konstruktor
    ///</summary>
    public ControlsManagerWindow()
    {
      InitializeComponent();
    }

    ///<summary>
    /// Dirty
    ///</summary>
    public bool IsModified
    {
      get { return _isModified; }
      set 
      {
        // The title is only rewritten on a real change, so setting true twice never gives "Title *
        // *". The old marker is stripped first and added back only for true, so "Controls Manager
        // *" becomes "Controls Manager" on false.
        if (value != _isModified)
        {
          string title = Title;
          if (title.EndsWith(" *"))
            title = title.Substring (0, title.Length - 2);

          if (value == true)
            title += " *";

          Title = title;
        }

        _isModified = value; 
      }
    }


    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
    }
  }
}
