/*
 * Draws one line of text that scrolls from right to left across a filled background. A
 * DispatcherTimer asks for a repaint every 20 ms while EnableAnimation is true. OnRender works out
 * the text position from a Stopwatch started at construction, so the speed stays at 150 units per
 * second however often frames arrive.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Diagnostics;
using System.Windows.Threading;

namespace SollaZa.View
{
    public class NewsTickerControl : Control
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(NewsTickerControl),
            new PropertyMetadata(""));
        public static readonly DependencyProperty EnableAnimationProperty =
            DependencyProperty.Register("EnableAnimation", typeof(bool), typeof(NewsTickerControl),
            new PropertyMetadata(true));

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public bool EnableAnimation
        {
            get
            {
                return (bool)GetValue(EnableAnimationProperty);
            }
            set
            {
                SetValue(EnableAnimationProperty, value);
            }
        }

        const double DIUnitsPerSecond = 150;
        const double MinimumTextHeight = 4;
        const double TextPadding = 4;
        DispatcherTimer timer;
        Stopwatch stopwatch;

        public NewsTickerControl()
        {
            Foreground = new SolidColorBrush(Colors.White);
            Background = new SolidColorBrush(Colors.Black);
            ClipToBounds = true;

            stopwatch = new Stopwatch();
            stopwatch.Start();

            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(20);
            timer.Tick += timer_Tick;
            timer.IsEnabled = true;
            // Off screen the timer stops, so the dispatcher no longer holds the control; it starts
            // again when the control is shown.
            Loaded += (s, e) => timer.Start();
            Unloaded += (s, e) => timer.Stop();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            if (EnableAnimation)
            {
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(Background, null, new Rect(0, 0, this.ActualWidth, this.ActualHeight));

            if (Text != null)
            {
                string text = Text;
                // Line breaks become spaces so the text stays on one line.
                text = text.Replace('\n', ' ');
                text = text.Replace('\r', ' ');

                // The font size fills the height minus the padding at top and bottom, so a 30-unit
                // control gives 22.
                double h = Math.Max(MinimumTextHeight, ActualHeight - 2 * TextPadding);
                FormattedText f = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                    new Typeface("Arial"), h,
                                    Foreground);

                // C# % keeps the sign of the dividend, so the offset cycles from 0 down to -(text
                // width + control width), and adding ActualWidth makes the text start at the right
                // edge. Example: width 400, text width 600 and 2 s elapsed give -300 % 1000 =
                // -300, and adding 400 gives x = 100.
                double offset = -stopwatch.Elapsed.TotalSeconds * DIUnitsPerSecond;
                offset = offset % (f.Width + this.ActualWidth);

                offset += ActualWidth;

                drawingContext.DrawText(f, new Point(offset, TextPadding));
            }
        }
    }
}
