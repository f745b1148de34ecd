/*
 * Borderless startup splash that shows the current initialization step.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

using System.Windows.Threading;

namespace Calrerix.Studio.Windows
{
  /// <summary>
  /// Interaction logic for InitializeWindow.xaml
  /// </summary>
  public partial class InitializeWindow : Window
  {
    public InitializeWindow()
    {
      InitializeComponent();
    }

    public void SetAction(string action)
    {
      txtAction.Text = action;
      // Invoking an empty delegate at Render priority waits for pending rendering, so the new text
      // appears while startup work holds the UI thread.
      txtAction.Dispatcher.Invoke (new Action (delegate
      {
      }), DispatcherPriority.Render); // refresh
    }
  }
}
