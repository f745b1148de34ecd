/*
 * A TextBox meant to hold only a bounded non-negative integer. Typed input must be all digits,
 * while paste and drop are blocked entirely. Setting Value clamps it into the range from MinValue
 * to MaxValue, and the mouse wheel steps it by one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Calrerix.Studio.Core.Controls
{
  public class NumericTextBox : TextBox
  {
    //----------------------------------------------------------------------------
    /// <summary>
    /// Returns Integer value of string.
    /// </summary>
    //============================================================================
    public int Value
    {
      // Empty text reads as MinValue.
      get { return string.IsNullOrEmpty(this.Text) ? _minValue : Convert.ToInt32(this.Text); }
      set
      {
        // Values outside the range are clamped. With the defaults of 0 and 100, setting 150 stores
        // "100" and setting -5 stores "0".
        if (value < _minValue) value = _minValue;
        if (value > _maxValue) value = _maxValue;
        this.Text = value.ToString();
      }
    }

    private int _minValue = 0;
    public int MinValue
    {
      get { return _minValue; }
      set 
      {
        // A negative minimum is rejected, so no minus sign is ever needed in the text, and typed
        // input is limited to digits.
        if (value < 0)
          throw new ArgumentOutOfRangeException();
        _minValue = value;
      }
    }

    private int _maxValue = 100;
    public int MaxValue
    {
      get { return _maxValue; }
      set { _maxValue = value;}
    }

    protected override void OnInitialized(System.EventArgs e)
    {
      base.OnInitialized(e);
      DataObject.AddPastingHandler(this, new DataObjectPastingEventHandler(OnPaste));
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
      base.OnMouseWheel(e);

      // Each wheel notch moves the value by one, and the Value setter keeps the result inside the
      // range.
      if (e.Delta < 0)
        this.Value--;
      else if (e.Delta > 0)
        this.Value++;

      e.Handled = true;
    }

    protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
    {
      base.OnPreviewTextInput(e);

      bool all_digits = true;
      foreach(char ch in e.Text)
      {
        // Any character outside '0' to '9' rejects the whole input chunk, including a minus sign
        // or a decimal separator.
        if(ch < '0' || ch > '9')
          all_digits = false;
      }
      e.Handled = !all_digits;
    }

    protected override void OnDrop(DragEventArgs e)
    {
      e.Handled = true;
    }

    private void OnPaste(object sender, DataObjectEventArgs e)
    {
      // Every paste is cancelled, so only typed digits or the Value setter can change the text.
      e.CancelCommand();
      e.Handled = true;
    }
  }
}
