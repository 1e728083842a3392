/*
 * Implements a colour-wheel popup that picks a hue and saturation by mouse position and a
 * brightness by a slider. A click or drag inside the wheel converts the pointer's angle and
 * distance from the centre into HSV at full brightness, which becomes both BaseColor and
 * CurrentColor. The slider then scales BaseColor's RGB channels down to give CurrentColor. Setting
 * CurrentColor raises change notifications for the two preview brushes, which are rebuilt on every
 * read. Select raises DataColorChanged with CurrentColor; Select, Cancel and Escape all remove the
 * control from its parent panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System;
using CyrizaWPF.Controls;
using System.ComponentModel;

namespace NeuraviewWPF
{
    public partial class ColorPicker : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Always stored at full brightness (V = 1), so the slider can darken it without losing the
        /// hue.
        /// </summary>
        Color _baseColor = new Color();
        /// <summary>
        /// The colour that is reported on Select: BaseColor after the slider's darkening, or an
        /// exact initial colour.
        /// </summary>
        Color _currentColor = new Color();
        double _valueSliderValue = 0.0;

        /// <summary>
        /// True only between a MouseDown inside the wheel and the next MouseUp; it gates drag
        /// updates in ColorWheel_MouseMove.
        /// </summary>
        bool isMouseDown = false;

        public event DataColorChangedRoutedEventHandler DataColorChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public ColorPicker()
        {
            // The properties are set before InitializeComponent, when no handlers are attached
            // yet, so their notifications go nowhere.
            BaseColor = Color.FromRgb(255, 255, 255);
            CurrentColor = Color.FromRgb(255, 255, 255);
            InitializeComponent();
        }

        public ColorPicker(Color initialColor)
        {
            // BaseColor is normalised to full brightness, while CurrentColor keeps the exact
            // colour passed in, so a dark initial colour is still reported unchanged if Select is
            // pressed immediately.
            BaseColor = initialColor;
            CurrentColor = initialColor;
            InitializeComponent();
        }

        public Color BaseColor
        {
            get
            {
                return _baseColor;
            }
            private set
            {
                double hue, saturation, brightness;

                // This round-trips through HSV to force V to 1. For example, (128,0,0) becomes
                // (255,0,0). Any grey has zero saturation, so at V 1 HSVToRGB returns white for it.
                ColorToHSV(value, out hue, out saturation, out brightness);
                _baseColor = HSVToColor(hue, saturation, 1.0);

                OnPropertyChanged("BaseColor");
            }
        }

        public Color CurrentColor
        {
            get
            {
                return _currentColor;
            }
            private set
            {
                _currentColor = value;

                OnPropertyChanged("CurrentColor");

                // The assigned value is ignored. These setters exist only to raise
                // PropertyChanged, so that bindings re-read the getters, which build fresh brushes
                // from CurrentColor and BaseColor.
                PreviewColorBrush = null;
                PreviewSliderBrush = null;
            }
        }

        public System.Windows.Media.Brush PreviewColorBrush
        {
            get
            {
                return new System.Windows.Media.SolidColorBrush(CurrentColor);
            }
            set
            {
                OnPropertyChanged("PreviewColorBrush");
            }
        }

        public System.Windows.Media.Brush PreviewSliderBrush
        {
            get
            {
                // The gradient runs from BaseColor at offset 0 to black at offset 1, matching the
                // darkening that ValueSlider_ValueChanged applies as the slider value rises from 0
                // toward 1.
                return new System.Windows.Media.LinearGradientBrush()
                {
                    GradientStops = { 
                        new System.Windows.Media.GradientStop(Colors.Black, 1.0),
                        new System.Windows.Media.GradientStop(BaseColor, 0)
                    }
                };
            }
            set
            {
                OnPropertyChanged("PreviewSliderBrush");
            }
        }

        public double ValueSliderValue
        {
            get
            {
                return _valueSliderValue;
            }
            set
            {
                _valueSliderValue = value;
                OnPropertyChanged("ValueSliderValue");
            }
        }

        private void ColorPicker_Loaded(object sender, RoutedEventArgs e)
        {
            double hue = 0.0, saturation = 0.0, value = 0.0;
            ColorToHSV(CurrentColor, out hue, out saturation, out value);

            _previewCursor.Margin = new Thickness(0, (1 - value) * _previewSlider.ActualHeight + _previewSlider.Margin.Top, 0, 0);
            // This is the inverse of ValueSlider_ValueChanged's falloff: a colour with V = 0.75
            // gives a slider value of 0.25.
            ValueSliderValue = Math.Abs(1 - value);
        }

        #region InputHandling

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cursor position depends on the wheel's ActualHeight, so it is recomputed after
            // every resize.
            SetColorCursor();
        }

        private void SelectColor_Click(object sender, RoutedEventArgs e)
        {
            // The event fires before the control removes itself, so handlers still see it attached
            // to its parent.
            DataColorChangedRoutedEventArgs ev = new DataColorChangedRoutedEventArgs();
            ev.DataColor = CurrentColor;
            if (DataColorChanged != null)
            {
                DataColorChanged(this, ev);
            }
            CloseWindow();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            CloseWindow();
        }

        private void ColoPicker_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CloseWindow();
            }
        }

        private void ColorWheel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point mousePosition = Mouse.GetPosition(_colorWheel);

            // The centre is taken as half the width on both axes, so the wheel is treated as
            // square, and that half-width is also the radius.
            double centerOfColorWheel = _colorWheel.ActualWidth / 2;
            double xDifference = mousePosition.X - centerOfColorWheel;
            double yDifference = mousePosition.Y - centerOfColorWheel;
            double distanceFromOrigin = Math.Sqrt(xDifference * xDifference + yDifference * yDifference);

            //Only perform operation if within circle, don't want to operate on corners of image.
            if(distanceFromOrigin <= centerOfColorWheel)
            {
                isMouseDown = true;
                // Capturing the mouse keeps mouse events going to the wheel while dragging.
                // MouseUp bubbles to ColorPicker_MouseUp, which clears the flag and releases the
                // capture.
                _colorWheel.CaptureMouse();
                UpdateColor();
            }
        }

        private void ColorPicker_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = false;
            _colorWheel.ReleaseMouseCapture();
        }

        private void ColorWheel_MouseMove(object sender, MouseEventArgs e)
        {
            // IsMouseOver stops updates while a captured drag is outside the wheel's bounds;
            // GetColorUsingMouse also ignores points outside the circle.
            if (_colorWheel.IsMouseOver && isMouseDown)
            {
                UpdateColor();
            }
        }

        private void ValueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A slider value of 0 keeps BaseColor and higher values darken it. For example, with
            // base (255,0,0) a value of 0.25 gives a falloff of 0.75 and R = (byte)191.25 = 191.
            double valueFalloff = 1 - _valueSlider.Value;

            double r = BaseColor.R;
            double g = BaseColor.G;
            double b = BaseColor.B;

            CurrentColor = new Color()
            {
                A = 255,
                R = (byte)(r * valueFalloff),
                G = (byte)(g * valueFalloff),
                B = (byte)(b * valueFalloff)
            };

            // The cursor's top moves down in proportion to the darkening: at falloff 0.75 it sits
            // a quarter of the way down the preview slider, offset by the slider's own top margin.
            double cursorLocation = (_previewSlider.ActualHeight) - (_previewSlider.ActualHeight * valueFalloff);
            cursorLocation += _previewSlider.Margin.Top;
            _previewCursor.Margin = new Thickness(0, cursorLocation, 0, 0);
        }
        #endregion

        private void CloseWindow()
        {
            Panel parent = VisualTreeHelper.GetParent(this) as Panel;
            if (parent != null)
            {
                parent.Children.Remove(this);
            }
        }

        private void UpdateColor()
        {
            Color fromMouse = GetColorUsingMouse();
            // Skips all work when the pointer maps to the same colour, including points outside
            // the circle, for which GetColorUsingMouse returns CurrentColor.
            if (CurrentColor != fromMouse)
            {
                BaseColor = fromMouse;
                CurrentColor = fromMouse;
                SetColorCursor();
                // A new pick is at full brightness, so the brightness cursor returns to the top
                // and ValueSliderValue is reset to 0 to match.
                _previewCursor.Margin = new Thickness(0, _previewSlider.Margin.Top, 0, 0);
                ValueSliderValue = 0.0;
            }
        }

        private Color GetColorUsingMouse()
        {
            //Calculate the distance from the center of the circle to set saturation and the angle to set hue
            Point mousePosition = Mouse.GetPosition(_colorWheel);

            double centerOfColorWheel = _colorWheel.ActualWidth / 2;
            double deltaX = mousePosition.X - centerOfColorWheel;
            double deltaY = mousePosition.Y - centerOfColorWheel;

            // Atan2 yields angles from -180 to 180 degrees, with screen Y growing downward.
            // Negative hues are wrapped by HSVToRGB. For example, a point straight below the
            // centre gives hue 90, which with saturation 1 yields (127,255,0).
            double angle = Math.Atan2(deltaY, deltaX);
            double hue = (angle * 180 / Math.PI);

            double distanceFromOrigin = Math.Sqrt(deltaX * deltaX + deltaY * deltaY);

            //mouse is outside of the wheel, do not update the color
            if (distanceFromOrigin > centerOfColorWheel)
            {
                return CurrentColor;
            }

            // Saturation grows linearly from 0 at the centre to 1 at the rim; Min guards against
            // rounding just past the edge.
            double saturation = Math.Min((distanceFromOrigin / centerOfColorWheel), 1);

            return HSVToColor(hue, saturation, 1.0);
        }

        private void SetColorCursor()
        {
            double hue = 0.0, saturation = 0.0, value = 0.0;
            ColorToHSV(CurrentColor, out hue, out saturation, out value);

            // This is the inverse of GetColorUsingMouse: saturation sets the distance from the
            // centre and hue sets the angle, so the cursor lands where that colour would be
            // picked. Height is used as the radius here and width is used there, which agree only
            // for a square wheel.
            double cursorRadius = saturation * (_colorWheel.ActualHeight / 2);

            double x = 0.0, y = 0.0;
            double angleInRads = hue * (System.Math.PI / 180);

            x = cursorRadius * Math.Cos(angleInRads);
            y = cursorRadius * Math.Sin(angleInRads);

            _colorCursor.Margin = new Thickness(0, 0, -x * 2, -y * 2);
        }

        private static void HSVToRGB(double h, double s, double v, out double r, out double g, out double b)
        {
            // Zero saturation returns the grey of brightness v; zero value returns black.
            if (s <= 0)
            {
                r = Math.Min(Math.Max(v, 0), 1.0);
                g = r;
                b = r;
            }
            else if (v <= 0)
            {
                r = 0;
                g = 0;
                b = 0;
            }
            else
            {
                if (s > 1.0) s = 1.0;
                if (v > 1.0) v = 1.0;

                // Only one wrap is applied, so h must lie in [-360, 720). For example, h = 800
                // becomes 440, giving sector 7 and the ArgumentException below.
                if (h < 0) h += 360;
                if (h >= 360) h -= 360;

                // The hue circle is split into six 60-degree sectors. For example, h = 90 gives
                // sector 1.5, so sectorInt is 1 and the fraction is 0.5.
                double sector = h / 60;
                int sectorInt = (int)Math.Floor(sector);
                double fractionalSector = sector - sectorInt;

                // p is the lowest channel, q falls and t rises across the sector, and v is the
                // highest. With s = 1, v = 1 and fraction 0.5, p = 0 and q = t = 0.5.
                double p = v * (1d - s);
                double q = v * (1d - s * fractionalSector);
                double t = v * (1d - s * (1d - fractionalSector));

                switch (sectorInt)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;

                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;

                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;

                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;

                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;

                    case 5:
                        r = v;
                        g = p;
                        b = q;
                        break;

                    default:
                        throw new ArgumentException();
                }
            }
        }

        public static System.Drawing.Color HSVToDrawColor(double H, double S, double V)
        {
            double r, g, b;

            HSVToRGB(H, S, V, out r, out g, out b);

            // Channels are truncated rather than rounded, so 0.5 becomes 127, not 128.
            byte red = (byte)(r * 255);
            byte green = (byte)(g * 255);
            byte blue = (byte)(b * 255);

            return System.Drawing.Color.FromArgb(red, green, blue);
        }

        public static Color HSVToColor(double H, double S, double V)
        {
            double r, g, b;

            HSVToRGB(H, S, V, out r, out g, out b);

            // Uses the same truncation as HSVToDrawColor, but returns a WPF Color instead of a
            // System.Drawing one.
            byte red = (byte)(r * 255);
            byte green = (byte)(g * 255);
            byte blue = (byte)(b * 255);

            return Color.FromRgb(red, green, blue);
        }

        /// <summary>
        /// Inputs are expected in 0 to 1. The outputs are h in degrees [0, 360), and s and v in 0
        /// to 1.
        /// </summary>
        private void RGBToHSV(double r, double g, double b, out double h, out double s, out double v)
        {
            double min, max, delta;

            min = r < g ? r : g;
            min = min < b ? min : b;

            max = r > g ? r : g;
            max = max > b ? max : b;

            v = max; // v
            delta = max - min;
            if (max > 0.0)
            {
                // Saturation is the channel spread relative to the brightest channel. For example,
                // (1, 0.5, 0.5) gives s = 0.5.
                s = (delta / max); // s
            }
            else
            {
                // r = g = b = 0 // s = 0, v is undefined
                s = 0.0;
                h = 0.0;
                v = 0.0;
                return;
            }

            // Greys have no defined hue, so they are reported as hue 0.
            if (delta == 0.0)
            {
                //Start at red, counterclockwise
                h = 0;
            }
            else
            {
                if (r >= max)                           // > is bogus, just keeps compiler happy
                    h = (g - b) / delta;        // between yellow & magenta
                else if (g >= max)
                    h = 2.0 + (b - r) / delta;  // between cyan & yellow
                else
                    h = 4.0 + (r - g) / delta;  // between magenta & cyan

                h *= 60.0;                              // degrees
                // For example, (1, 0, 0.5) gives -0.5, which scales to -30 and wraps to 330.
                if (h < 0.0) h += 360.0;
            }
        }

        public void ColorToHSV(Color color, out double H, out double S, out double V)
        {
            double red = color.R;
            double green = color.G;
            double blue = color.B;

            // Dividing by 255 maps the byte channels into the 0 to 1 range that RGBToHSV expects.
            RGBToHSV(red / 255, green / 255, blue / 255, out H, out S, out V);
        }
    }
}
