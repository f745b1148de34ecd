/*
 * Lets the user pick an ARGB color by dragging on a hue strip, a saturation/value field, and red,
 * green, blue and alpha strips, or by typing channel numbers. The result is exposed as the
 * SelectedColor dependency property and the SelectedColorChanged event. The working state is a set
 * of pixel offsets, one per strip plus a point in the field, and colors are computed by dividing
 * those offsets by the controls' current sizes. While dragging, the handlers update the offsets
 * and redraw the selectors, gradients and sample; SelectedColor is assigned only on mouse release
 * or when a text box loses focus. Setting SelectedColor, from outside or inside, turns it back
 * into offsets through CalculateValuesFromRGB and refreshes every visual.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calrerix.Studio.Core.Media;
using System.Windows.Threading;

namespace Calrerix.XAML.Designer.Controls
{
    /// <summary>
    /// Interaction logic for ColorPicker.xaml
    /// </summary>
    public partial class ColorPicker : UserControl
    {
        public ColorPicker()
        {
            InitializeComponent();
            // Binding expressions in the markup resolve against the control itself.
            DataContext = this;
            // Offsets are stored in pixels and derived from ActualWidth and ActualHeight, which
            // change on layout, so each resize rebuilds them from the current SelectedColor.
            SizeChanged += (s, e) =>
            {
                CalculateValuesFromRGB(SelectedColor);
                UpdateSelectedColorSample();
            };
        }

        /// <summary>
        /// Raised after every change of SelectedColor, once the visuals have been refreshed.
        /// </summary>
        public event EventHandler SelectedColorChanged;
        #region dependency properties

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SelectedColor.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker), new FrameworkPropertyMetadata(Colors.Black, OnSelectedColorChanged));
        #endregion

        #region callbacks

        /// <summary>
        /// Runs for every value change, including the commits made by the mouse-up and text
        /// handlers. Those paths therefore compute offsets twice: once while dragging and again
        /// here from the committed color.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = d as ColorPicker;
            picker.CalculateValuesFromRGB((Color)e.NewValue);
            picker.UpdateFieldBackground();
            picker.UpdateSelectedColorSample();

            if (picker != null && picker.SelectedColorChanged != null)
                picker.SelectedColorChanged(picker, EventArgs.Empty);
        }
        #endregion

        #region height and width helpers

        /// <summary>
        /// Sizes of the strips and the field; every offset is divided by one of these to get a 0–1
        /// fraction.
        /// </summary>
        private double RainbowHeight { get { return rainbowChooser.ActualHeight; } }
        private double ColorFieldHeight
        {
            get { return colorField.ActualHeight; }
        }

        private double ColorFieldWidth
        {
            get { return colorField.ActualWidth; }
        }

        private double RedFieldWidth
        {
            get { return redGradient.ActualWidth; }
        }

        private double GreenFieldWidth
        {
            get { return greenGradient.ActualWidth; }
        }

        private double BlueFieldWidth
        {
            get { return blueGradient.ActualWidth; }
        }

        private double AlphaFieldWidth
        {
            get { return alphaField.ActualWidth; }
        }
        #endregion

        #region fields

        /// <summary>
        /// Pixel offsets of the selectors: hue along the rainbow's height, red, green, blue and
        /// alpha along their strips' widths, and the field point as saturation (X) and inverted
        /// value (Y). Colors are derived from these on demand.
        /// </summary>
        private double _posHue;
        private double _posRed;
        private double _posGreen;
        private double _posBlue;
        private double _posAlpha;
        private Point _posField = new Point();
        private const byte CMIN = 0;
        private const byte CMAX = 255;
        #endregion

        #region methods

        /// <summary>
        /// Gets a color according to given position.
        /// </summary>
        /// <param name="position">The position of the color in the rainbow color model.</param>
        /// <returns>The color ranging from (255,0,0) to (255,0,255).</returns>
        public static Color GetColorFromPosition(double position)
        {
            // The position is scaled into six 255-wide segments between the seven listed colors; a
            // is the offset within a segment and b is its complement. Example: 127.5 × 6 = 765, so
            // part is 3, a is 0 and b is 255, giving (0,255,255) cyan. 21.25 × 6 = 127.5, so part
            // is 0 and a is 127, giving (255,127,0). Part 6 is reached only at exactly 255, which
            // returns red again.
            int length = 6; // { red, yellow, green, cyan, blue, magenta, red }

            position *= length;

            byte a = (byte)(position % (double)CMAX);
            byte b = (byte)(CMAX - a);

            int part = (int)(position / (double)CMAX);

            switch (part)
            {
                case 0: return Color.FromArgb(CMAX, CMAX, a, CMIN);
                case 1: return Color.FromArgb(CMAX, b, CMAX, CMIN);
                case 2: return Color.FromArgb(CMAX, CMIN, CMAX, a);
                case 3: return Color.FromArgb(CMAX, CMIN, b, CMAX);
                case 4: return Color.FromArgb(CMAX, a, CMIN, CMAX);
                case 5: return Color.FromArgb(CMAX, CMAX, CMIN, b);
                case 6: return Color.FromArgb(CMAX, CMAX, a, CMIN);
                default: return Colors.Black;
            }
        }

        /// <summary>
        /// All four channels, alpha included, come from the strip offsets and are rounded to
        /// nearest by adding 0.5 before truncating. An offset at half its strip gives 127.5 + 0.5,
        /// stored as 128.
        /// </summary>
        private Color GetColor()
        {
            return Color.FromArgb(
                (byte)((_posAlpha / AlphaFieldWidth) * CMAX + 0.5),
                (byte)((_posRed / RedFieldWidth) * CMAX + 0.5),
                (byte)((_posGreen / GreenFieldWidth) * CMAX + 0.5),
                (byte)((_posBlue / BlueFieldWidth) * CMAX + 0.5));
        }

        private Color GetColorFromHSV()
        {
            // Y is inverted, so the top of the field is full value and the bottom is black; X runs
            // from no saturation at the left edge to full saturation at the right.
            double value = 1 - (_posField.Y / ColorFieldHeight);
            double saturation = _posField.X / ColorFieldWidth;

            // The hue offset, taken as a fraction of the rainbow's height, is scaled to 0–360
            // degrees. Unlike GetColor, alpha here is truncated rather than rounded.
            var res = ColorConvert.ToRgb((_posHue / RainbowHeight) * 360d, saturation, value);
            res.A = (byte)((_posAlpha / AlphaFieldWidth) * CMAX);

            return res;
        }

        /// <summary>
        /// This color is always opaque and truncated; it feeds only the channel gradients, so their
        /// stops ignore the current alpha.
        /// </summary>
        private Color GetColorFromRGB()
        {
            return Color.FromArgb(
                CMAX,
                (byte)((_posRed / RedFieldWidth) * CMAX),
                (byte)((_posGreen / GreenFieldWidth) * CMAX),
                (byte)((_posBlue / BlueFieldWidth) * CMAX));
        }

        private Color GetColorFromHue()
        {
            // Passes a 0–255 hue position, which GetColorFromPosition maps to a fully saturated
            // color.
            return GetColorFromPosition((_posHue / RainbowHeight) * CMAX);
        }


        /// <summary>
        /// Called when the hue moves. The RGB offsets are re-derived from the hue, field point and
        /// alpha, while the field point itself is untouched, so the chosen saturation and value are
        /// kept.
        /// </summary>
        private void CalculateValuesFromHuePos()
        {
            var color = GetColorFromHSV();

            _posRed = ((double)color.R / CMAX) * RedFieldWidth;
            _posGreen = ((double)color.G / CMAX) * GreenFieldWidth;
            _posBlue = ((double)color.B / CMAX) * BlueFieldWidth;

            UpdateRedSelector();
            UpdateGreenSelector();
            UpdateBlueSelector();
            UpdateFieldBackground();
            UpdateSelectedColorSample();
        }

        /// <summary>
        /// The inverse of the getters: each component is scaled by the size of its control.
        /// Example: value 0.25 on a 200-pixel-high field gives Y = (1 − 0.25) × 200 = 150.
        /// </summary>
        private void CalculateValuesFromRGB(Color value)
        {
            var hsv = ColorConvert.ToHsv(value);

            // A gray has no meaningful hue, so the hue offset is kept and the hue strip does not
            // jump when saturation reaches zero.
            if (hsv.Saturation > 0)
                _posHue = (hsv.Hue / 360) * RainbowHeight;
            _posField.Y = (1d - hsv.Value) * ColorFieldHeight;
            _posField.X = hsv.Saturation * ColorFieldWidth;
            _posAlpha = ((double)value.A / CMAX) * AlphaFieldWidth;
            _posRed = ((double)value.R / CMAX) * RedFieldWidth;
            _posGreen = ((double)value.G / CMAX) * GreenFieldWidth;
            _posBlue = ((double)value.B / CMAX) * BlueFieldWidth;

            UpdateFieldBackground();
            UpdateFieldSelector();

            UpdateRedSelector();
            UpdateGreenSelector();
            UpdateBlueSelector();

            UpdateAlphaGradient();
            UpdateAlphaSelector();
        }

        private void UpdateAlpha(double x)
        {
            // Clamped to the strip, so dragging past either end pins alpha at 0 or 255. Only alpha
            // changes here, so no other offsets are recomputed.
            _posAlpha = Math.Max(0, Math.Min(x, AlphaFieldWidth));

            UpdateSelectedColorSample();
        }

        private void UpdateAlphaSelector()
        {
            // Each selector is centered on its offset by subtracting half its width; the other
            // selectors follow the same pattern.
            Canvas.SetLeft(alphaSelector, (_posAlpha - (alphaSelector.ActualWidth / 2)));
            double val = ((_posAlpha / AlphaFieldWidth) * CMAX);
            alphaValue.Text = ((int)(val + 0.5)).ToString();
        }

        private void UpdateRed(double x)
        {
            // The clamp keeps red in 0–255. Rebuilding every offset from the resulting color makes
            // the hue strip and the field follow the new red value.
            _posRed = Math.Max(0, Math.Min(x, RedFieldWidth));

            CalculateValuesFromRGB(GetColor());

            UpdateFieldBackground();
            UpdateSelectedColorSample();
        }

        private void UpdateGreen(double x)
        {
            // Same flow as UpdateRed, for the green channel.
            _posGreen = Math.Max(0, Math.Min(x, GreenFieldWidth));

            CalculateValuesFromRGB(GetColor());

            UpdateFieldBackground();
            UpdateSelectedColorSample();
        }

        private void UpdateBlue(double x)
        {
            // Same flow as UpdateRed, for the blue channel.
            _posBlue = Math.Max(0, Math.Min(x, BlueFieldWidth));

            CalculateValuesFromRGB(GetColor());

            UpdateFieldBackground();
            UpdateSelectedColorSample();
        }

        private void UpdateHuePos(double y)
        {
            // Moves only the hue; the RGB offsets then follow through CalculateValuesFromHuePos.
            _posHue = Math.Max(0, Math.Min(y, RainbowHeight));

            UpdateHueSelector();

            CalculateValuesFromHuePos();
        }

        private void UpdateFieldSelectorXY(double x, double y, bool fromField)
        {
            _posField.X = Math.Max(0, Math.Min(x, ColorFieldWidth));
            _posField.Y = Math.Max(0, Math.Min(y, ColorFieldHeight));

            // The hue offset is saved and restored because CalculateValuesFromRGB recomputes hue
            // from the resulting RGB color. That could move the hue selector away from where the
            // user placed it while they drag in the field.
            var hue = _posHue;
            CalculateValuesFromRGB(GetColorFromHSV());
            _posHue = hue;
            UpdateFieldBackground();

            UpdateFieldSelector();

            UpdateSelectedColorSample();
        }

        private void UpdateFieldBackground()
        {
            // The field is painted with the fully saturated color at the current hue offset.
            colorField.Background = new SolidColorBrush(GetColorFromHue());
        }

        private void UpdateFieldSelector()
        {

            Canvas.SetLeft(colorSelector, (_posField.X - (colorSelector.ActualWidth / 2)));
            Canvas.SetTop(colorSelector, (_posField.Y - (colorSelector.ActualHeight / 2)));
        }

        /// <summary>
        /// Refreshes the visuals after an offset change. The sample and the hex text use GetColor,
        /// so they include alpha; Color.ToString gives the #AARRGGBB form.
        /// </summary>
        private void UpdateSelectedColorSample()
        {
            var color = GetColor();
            colorSample.Fill = new SolidColorBrush(color);

            UpdateAlphaSelector();
            UpdateRedSelector();
            UpdateGreenSelector();
            UpdateBlueSelector();
            UpdateHueSelector();

            hexColorValue.Text = color.ToString();
        }

        private void UpdateHueSelector()
        {
            Canvas.SetTop(hueSelector, (_posHue - (hueSelector.ActualHeight / 2)) + 1);
        }

        private void UpdateRedSelector()
        {
            Canvas.SetLeft(redSelector, (_posRed - (redSelector.ActualWidth / 2)));
            double val = ((_posRed / RedFieldWidth) * CMAX);
            redValue.Text = ((int)(val + 0.5)).ToString();
            // The other strips' gradients are built from the current red value, so moving red
            // redraws them too.
            UpdateGreenGradient();
            UpdateBlueGradient();
            UpdateAlphaGradient();
            UpdateHueSelector();
        }

        private void UpdateGreenSelector()
        {
            Canvas.SetLeft(greenSelector, (_posGreen - (greenSelector.ActualWidth / 2)));
            double val = ((_posGreen / GreenFieldWidth) * CMAX);
            greenValue.Text = ((int)(val + 0.5)).ToString();
            UpdateRedGradient();
            UpdateBlueGradient();
            UpdateAlphaGradient();
            UpdateHueSelector();
        }

        private void UpdateBlueSelector()
        {
            Canvas.SetLeft(blueSelector, (_posBlue - (blueSelector.ActualWidth / 2)));
            double val = ((_posBlue / BlueFieldWidth) * CMAX);
            blueValue.Text = ((int)(val + 0.5)).ToString();
            UpdateRedGradient();
            UpdateGreenGradient();
            UpdateAlphaGradient();
            UpdateHueSelector();
        }

        private void UpdateAlphaGradient()
        {
            // Runs from a transparent to an opaque version of the current color, so the strip
            // previews each alpha level.
            Color color2 = GetColor();
            Color color1 = color2;
            color2.A = CMAX;
            color1.A = 0;

            alphaGradient.Fill = new LinearGradientBrush
            {
                GradientStops = new GradientStopCollection
                {
                    new GradientStop() { Offset = 0, Color = color1 },
                    new GradientStop() { Offset = 1, Color = color2 }
                }
            };
        }

        private void UpdateRedGradient()
        {
            // Each channel gradient keeps the other two channels and sweeps its own from 0 to 255,
            // so a strip shows what dragging that channel alone produces.
            Color color1 = GetColorFromRGB();
            Color color2 = color1;
            color1.R = 0;
            color2.R = CMAX;

            redGradient.Fill = new LinearGradientBrush
            {
                GradientStops = new GradientStopCollection
                {
                    new GradientStop() { Offset = 0, Color = color1 },
                    new GradientStop() { Offset = 1, Color = color2 }
                }
            };
        }
        private void UpdateGreenGradient()
        {
            Color color1 = GetColorFromRGB();
            Color color2 = color1;
            color1.G = 0;
            color2.G = CMAX;

            greenGradient.Fill = new LinearGradientBrush
            {
                GradientStops = new GradientStopCollection
                {
                    new GradientStop() { Offset = 0, Color = color1 },
                    new GradientStop() { Offset = 1, Color = color2 }
                }
            };
        }
        private void UpdateBlueGradient()
        {
            Color color1 = GetColorFromRGB();
            Color color2 = color1;
            color1.B = 0;
            color2.B = CMAX;

            blueGradient.Fill = new LinearGradientBrush
            {
                GradientStops = new GradientStopCollection
                {
                    new GradientStop() { Offset = 0, Color = color1 },
                    new GradientStop() { Offset = 1, Color = color2 }
                }
            };
        }

        /// <summary>
        /// Normalizes the edited box's text first, then rebuilds the color from all four boxes,
        /// each falling back to the matching channel of SelectedColor. Example: typing 300 in the
        /// red box shows 255, while typing letters restores the old red value.
        /// </summary>
        private void EvaluateColorPart(TextBox textBox, byte defaultValue)
        {
            if (textBox != null)
            {
                int val = GetColorPartValue(textBox, defaultValue);
                textBox.Text = val.ToString();

                var color = SelectedColor;
                var red = GetColorPartValue(redValue, color.R);
                var green = GetColorPartValue(greenValue, color.G);
                var blue = GetColorPartValue(blueValue, color.B);
                var alpha = GetColorPartValue(alphaValue, color.A);

                // Assigning SelectedColor triggers OnSelectedColorChanged, which recalculates the
                // offsets and raises SelectedColorChanged.
                this.SelectedColor = Color.FromArgb(alpha, red, green, blue);

                CalculateValuesFromRGB(SelectedColor);
            }
        }

        /// <summary>
        /// Out-of-range integers are clamped, so -5 becomes 0 and 999 becomes 255; text that does
        /// not parse yields defaultValue.
        /// </summary>
        private byte GetColorPartValue(TextBox textBox, byte defaultValue)
        {
            int value;

            if (int.TryParse(textBox.Text, out value))
            {
                if (value < 0)
                    value = 0;

                if (value > CMAX)
                    value = CMAX;

                return (byte)value;
            }
            else
                return defaultValue;
        }
        #endregion

        #region event handlers

        private void Rainbow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move events coming while the pointer is outside the strip,
            // and the clamp in UpdateHuePos pins the hue at either end.
            rainbowChooser.CaptureMouse();
            UpdateHuePos(e.GetPosition(rainbowChooser).Y);
        }

        private void Rainbow_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves made without a prior button-down on this strip are ignored.
            if (!rainbowChooser.IsMouseCaptured)
                return;

            UpdateHuePos(e.GetPosition(rainbowChooser).Y);
        }

        private void Rainbow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button commits the drag: only here do SelectedColor and its event
            // change.
            rainbowChooser.ReleaseMouseCapture();

            SelectedColor = GetColor();
        }

        private void ColorField_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            colorField.CaptureMouse();
            Point point = e.GetPosition(colorField);
            UpdateFieldSelectorXY(point.X, point.Y, true);
        }

        private void ColorField_MouseMove(object sender, MouseEventArgs e)
        {
            if (!colorField.IsMouseCaptured)
                return;

            Point point = e.GetPosition(colorField);
            UpdateFieldSelectorXY(point.X, point.Y, true);
        }

        private void ColorField_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            colorField.ReleaseMouseCapture();

            // The field commits GetColorFromHSV, whose alpha is truncated rather than rounded as
            // in GetColor.
            SelectedColor = GetColorFromHSV();
        }

        private void AlphaField_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            alphaField.CaptureMouse();
            UpdateAlpha(e.GetPosition(alphaField).X);
        }

        private void AlphaField_MouseMove(object sender, MouseEventArgs e)
        {
            if (!alphaField.IsMouseCaptured)
                return;

            UpdateAlpha(e.GetPosition(alphaField).X);
        }

        private void AlphaField_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            alphaField.ReleaseMouseCapture();

            SelectedColor = GetColor();
        }

        private void RedField_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            redGradient.CaptureMouse();
            UpdateRed(e.GetPosition(redGradient).X);
        }

        private void RedField_MouseMove(object sender, MouseEventArgs e)
        {
            if (!redGradient.IsMouseCaptured)
                return;

            UpdateRed(e.GetPosition(redGradient).X);
        }

        private void RedField_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            redGradient.ReleaseMouseCapture();

            SelectedColor = GetColor();
        }

        private void GreenField_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            greenGradient.CaptureMouse();
            UpdateGreen(e.GetPosition(greenGradient).X);
        }

        private void GreenField_MouseMove(object sender, MouseEventArgs e)
        {
            if (!greenGradient.IsMouseCaptured)
                return;

            UpdateGreen(e.GetPosition(greenGradient).X);
        }

        private void GreenField_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            greenGradient.ReleaseMouseCapture();

            SelectedColor = GetColor();
        }

        private void BlueField_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            blueGradient.CaptureMouse();
            UpdateBlue(e.GetPosition(blueGradient).X);
        }

        private void BlueField_MouseMove(object sender, MouseEventArgs e)
        {
            if (!blueGradient.IsMouseCaptured)
                return;

            UpdateBlue(e.GetPosition(blueGradient).X);
        }

        private void BlueField_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            blueGradient.ReleaseMouseCapture();

            SelectedColor = GetColor();
        }

        private void redValue_LostFocus(object sender, RoutedEventArgs e)
        {
            var color = SelectedColor;
            // Typed values take effect on focus loss. The current channel is the fallback, so an
            // entry that does not parse restores the old value.
            EvaluateColorPart(sender as TextBox, color.R);
        }

        private void redValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void greenValue_LostFocus(object sender, RoutedEventArgs e)
        {
            var color = SelectedColor;
            EvaluateColorPart(sender as TextBox, color.G);
        }

        private void greenValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void blueValue_LostFocus(object sender, RoutedEventArgs e)
        {
            var color = SelectedColor;
            EvaluateColorPart(sender as TextBox, color.B);
        }

        private void blueValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void alphaValue_LostFocus(object sender, RoutedEventArgs e)
        {
            var color = SelectedColor;
            EvaluateColorPart(sender as TextBox, color.A);
        }

        private void alphaValue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
