/*
 * Scrolls a stack of slide title and content text boxes upward through a read window with WPF
 * storyboards, timing each line by its character count at a words-per-minute rate.
 * UpdateSlideMeasurements records every line's offset, height and length. MakeFullAnimation and
 * MakeSeekAnimation chain those into DoubleAnimations on the stack's translate Y. Play or
 * SeekToSlide then starts the result as the single active storyboard, which Stop, Pause, Resume
 * and the WordsPerMinute setter control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace SollaZa.NewRecordingStudio.View {
    /// <summary>
    /// This control shows text scrolling behind it for an autocue style script.
    /// The text can be aligned by adding or removing padding, font size and alignment
    /// to either line up new text with the top or stay in the same position when
    /// new text is added.
    /// </summary>
    public partial class Autocue : UserControl {

        private const double DefaultFontSize = 18;
        private const double DefaultApproxCharsPerLine = 15;
        private const double FixedTextWidth = 200; // in virtual units
        private const double DefaultSpeed = 100;
        private const int CharsPerWord = 5; // english approximation
        private const int CharsPerSlideTitle = 10; // english approximation
        private const double LinesInReadWindow = 2.5; // the area which the user is viewing inside
        private const double IntroTime = 3.0;
        private const double OutroTime = 5.0;

        /// <summary>
        /// The words-per-minute rate that the active storyboard's timings were built for; the
        /// setter divides by it to get the speed ratio.
        /// </summary>
        private double activeSBWpm = 0;
        private Storyboard activeStoryboard;
        private readonly string animationPath; // depends on the structure of our UI, so is determined at runtime

        private double wpm = 0;
        public double WordsPerMinute {
            get { return wpm; }
            set {
                wpm = value;
                if (activeStoryboard != null) {
                    // Line timings are fixed when the storyboard is built, so a change rescales
                    // the running one: built at 100 wpm and set to 150 gives a ratio of 1.5.
                    double ratio = wpm / activeSBWpm;
                    activeStoryboard.SetSpeedRatio(this, ratio);
                }
            }
        }
        private List<Slide> slides = new List<Slide>();
        private double fontSize = DefaultFontSize;
        /// <summary>
        /// Starts at -1 so the first arrange with any height above zero triggers a measurement.
        /// </summary>
        private double lastHeight = -1; // used to detect changes to the size of scriptStack

        public event EventHandler ReachedEnd;

        public Autocue() {
            InitializeComponent();
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new TranslateTransform(0, 0));
            transformGroup.Children.Add(new ScaleTransform(1, 1));
            scriptStack.RenderTransform = transformGroup;
            // Targets the Y of the TranslateTransform at index 0 of the group built above; the
            // ScaleTransform at index 1 is set in UserControl_SizeChanged.
            animationPath = "RenderTransform.(TransformGroup.Children)[0].(TranslateTransform.Y)";
            WordsPerMinute = DefaultSpeed;
            // The initial size is 200 / 15, about 13.3 virtual units, so roughly 15 characters fit
            // across the fixed text width.
            SetFontSize(FixedTextWidth / DefaultApproxCharsPerLine);
        }

        /// <summary>
        /// Sets the size of all the autocue text in "virtual" units.
        /// </summary>
        private void SetFontSize(double size) {
            foreach (Slide slide in slides) {
                slide.TitleBlock.FontSize = size;
                slide.ContentBlock.FontSize = size;
            }
            fontSize = size;
        }

        protected override Size ArrangeOverride(Size arrangeBounds) {
            Size result = base.ArrangeOverride(arrangeBounds);

            // Line positions only change when the stack's layout does, so they are re-measured
            // when its height moves by more than one unit rather than on every arrange pass.
            if (Math.Abs(scriptStack.ActualHeight - lastHeight) > 1) {
                UpdateSlideMeasurements();

                lastHeight = scriptStack.ActualHeight;
            }

            return result;
        }

        /// <summary>
        /// The new boxes get the current font size; their line measurements are taken later, in
        /// UpdateSlideMeasurements, once layout has run.
        /// </summary>
        public void AddSlide(string title, string text) {
            TextBox titleBlock = (TextBox)this.FindResource("titleTextBlock");
            titleBlock.Text = title;
            titleBlock.FontSize = this.fontSize;
            TextBox contentBlock = (TextBox)this.FindResource("contentTextBlock");
            contentBlock.Text = text;
            contentBlock.FontSize = this.fontSize;
            scriptStack.Children.Add(titleBlock);
            scriptStack.Children.Add(contentBlock);
            this.slides.Add(new Slide(titleBlock, contentBlock));
        }

        public void ClearSlides() {
            scriptStack.Children.Clear();
            slides.Clear();
        }

        public void Stop() {
            if (this.activeStoryboard != null) {
                // Passing this as the controlling object matches the Begin(this, true) calls,
                // which make the storyboard controllable for Stop, Pause, Resume and
                // SetSpeedRatio.
                this.activeStoryboard.Stop(this);
                this.activeStoryboard = null;
            }
        }

        public void Pause() {
            if (this.activeStoryboard != null) {
                this.activeStoryboard.Pause(this);
            }
        }
        public void Resume() {
            if (this.activeStoryboard != null) {
                this.activeStoryboard.Resume(this);
            }
        }
        /// <summary>
        /// Rebuilds each slide's line list: one entry for the title, charged CharsPerSlideTitle
        /// characters whatever its length, then one per content line, with offsets relative to the
        /// stack.
        /// </summary>
        private void UpdateSlideMeasurements() {
            foreach (Slide slide in slides) {
                slide.LineDefinitions.Clear();
                LineDefinition titleLine = new LineDefinition(
                    VisualTreeHelper.GetOffset(slide.TitleBlock).Y, slide.TitleBlock.ActualHeight, CharsPerSlideTitle);
                slide.LineDefinitions.Add(titleLine);
                Vector contentOffset = VisualTreeHelper.GetOffset(slide.ContentBlock);
                int line_offset = 0;
                for (int i = 0; i < slide.ContentBlock.LineCount; i++) {
                    int this_line_length = slide.ContentBlock.GetLineLength(i);
                    // Each line's rectangle comes from the index of its first character, tracked
                    // by summing the lengths of the earlier lines.
                    Rect this_line_rect = slide.ContentBlock.GetRectFromCharacterIndex(line_offset);
                    // if this isn't the last line, we calc the approx height using the distance until the next line
                    // otherwise, just use the height of the rect. this is not perfect, since characters can have
                    // unequal heights (e.g. letters can pass above and below the rendering height), but is close.
                    double this_height = (i == slide.ContentBlock.LineCount - 1) ?
                        (this_line_rect.Height) :
                        (slide.ContentBlock.GetRectFromCharacterIndex(line_offset + this_line_length).Top - this_line_rect.Top);
                    double verticalOffset = contentOffset.Y + this_line_rect.Top;
                    slide.LineDefinitions.Add(new LineDefinition(verticalOffset, this_height, this_line_length));
                    line_offset += this_line_length;
                }


                // Each height except the last is replaced by the distance to the next entry's
                // offset, so a gap such as the one between title and content scrolls with the
                // earlier line: with a title at 0 and content starting at 30, the title's height
                // becomes 30.
                for (int i = 0; i < slide.LineDefinitions.Count - 1; i++) {
                    var current = slide.LineDefinitions[i];
                    var next = slide.LineDefinitions[i + 1];
                    current.Height = next.OffsetY - current.OffsetY;
                }

            }
        }



        /// <summary>
        /// Returns seconds per character: at 100 wpm and 5 chars per word, 500 chars a minute
        /// gives 60/500 = 0.12 s per char.
        /// </summary>
        private double ComputeSecondsPerChar() {
            double charsPerSecond = (WordsPerMinute / 60.0) * CharsPerWord;
            double secondsPerChar = 1.0 / charsPerSecond;
            return secondsPerChar;
        }
        private Storyboard MakeFullAnimation(bool skipIntro, bool firstSlideOnly) {
            UpdateSlideMeasurements();

            double secondsPerChar = ComputeSecondsPerChar();
            Storyboard sb = new Storyboard();
            TimeSpan current_time = TimeSpan.Zero;

            if (!skipIntro) {
                var introTime = TimeSpan.FromSeconds(IntroTime);
                // The intro begins after OutroTime seconds and runs for IntroTime seconds, so with
                // it the first line starts at 8 s.
                current_time = TimeSpan.FromSeconds(OutroTime);
                // Starts the text three font sizes below its resting position, about 40 units at
                // the default 13.3, and slides it up to 0.
                var introAnimation = new DoubleAnimation(fontSize * 3, 0, new Duration(introTime));
                introAnimation.BeginTime = current_time;
                Storyboard.SetTargetName(introAnimation, scriptStack.Name);
                Storyboard.SetTargetProperty(introAnimation, new PropertyPath(animationPath));

                sb.Children.Add(introAnimation);
                current_time = current_time.Add(introTime);
            }

            foreach (Slide slide in slides) {
                foreach (LineDefinition line in slide.LineDefinitions) {
                    // At 100 wpm (0.12 s per char), a 15-character line takes 1.8 s and a title
                    // takes 1.2 s.
                    TimeSpan this_line_time = TimeSpan.FromSeconds(line.Length * secondsPerChar);
                    // Moves the stack from this line's top sitting at the read window centre to
                    // the next line's top sitting there; BeginTime chains the animations back to
                    // back.
                    DoubleAnimation animation = new DoubleAnimation(0 - line.OffsetY, 0 - (line.OffsetY + line.Height), new Duration(this_line_time));
                    animation.BeginTime = current_time;
                    Storyboard.SetTargetName(animation, scriptStack.Name);
                    Storyboard.SetTargetProperty(animation, new PropertyPath(animationPath));

                    sb.Children.Add(animation);
                    current_time = current_time.Add(this_line_time);
                }
                // With firstSlideOnly, only the first slide's lines are animated.
                if (firstSlideOnly) {
                    break;
                }
            }

            return sb;
        }

        private Storyboard MakeSeekAnimation(double startValue, Slide slide) {
            double secondsPerChar = ComputeSecondsPerChar();
            Storyboard sb = new Storyboard();
            TimeSpan current_time = TimeSpan.Zero;

            // The lines come from the last measurement; a slide with none yields an empty
            // storyboard.
            if (slide.LineDefinitions.Count == 0) {
                return sb;
            }

            var firstLineDef = slide.LineDefinitions[0];
            var newStart = 0 - firstLineDef.OffsetY;
            // The jump to the slide's first line takes distance / 200 seconds, capped at 0.5 s:
            // moving 60 units takes 0.3 s, and moving 400 units takes 0.5 s.
            var moveTime = Math.Abs(newStart - startValue) / FixedTextWidth;
            double maxMoveTime = 0.5;
            moveTime = Math.Min(maxMoveTime, moveTime);
            var moveTimeSpan = TimeSpan.FromSeconds(moveTime);

            var animation = new DoubleAnimation(startValue, newStart, new Duration(moveTimeSpan));
            animation.BeginTime = current_time;
            Storyboard.SetTargetName(animation, scriptStack.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(animationPath));
            sb.Children.Add(animation);
            current_time = current_time.Add(moveTimeSpan);

            foreach (LineDefinition line in slide.LineDefinitions) {
                TimeSpan this_line_time = TimeSpan.FromSeconds(line.Length * secondsPerChar);
                DoubleAnimation lineAnimation = new DoubleAnimation(0 - line.OffsetY, 0 - (line.OffsetY + line.Height), new Duration(this_line_time));
                lineAnimation.BeginTime = current_time;
                Storyboard.SetTargetName(lineAnimation, scriptStack.Name);
                Storyboard.SetTargetProperty(lineAnimation, new PropertyPath(animationPath));

                sb.Children.Add(lineAnimation);
                current_time = current_time.Add(this_line_time);
            }


            return sb;
        }
        public void SeekToSlide(int slide) {
            if (slide >= 0 && slide < this.slides.Count) {
                // The start point is the stack's current translate, read before Stop removes the
                // running animation's value, so the seek moves from wherever the text is shown
                // now.
                double origin = ((TranslateTransform)((TransformGroup)scriptStack.RenderTransform).Children[0]).Y;

                var storyboard = MakeSeekAnimation(origin, slides[slide]);

                Stop();
                activeSBWpm = WordsPerMinute;
                activeStoryboard = storyboard;
                storyboard.Completed += new EventHandler(sb_Completed);
                storyboard.Begin(this, true);
            }
        }

        public void Play(bool skipIntro, bool firstSlideOnly) {
            Stop();

            Storyboard sb = MakeFullAnimation(skipIntro, firstSlideOnly);

            activeSBWpm = WordsPerMinute;
            activeStoryboard = sb;
            sb.Completed += new EventHandler(sb_Completed);
            sb.Begin(this, true);
        }

        private void sb_Completed(object sender, EventArgs e) {
            if (ReachedEnd != null) {
                // Raised with null event args once every animation in the storyboard has finished.
                ReachedEnd(this, null);
            }
        }

        private void readWindow_SizeChanged(object sender, SizeChangedEventArgs e) {
            // Putting the stack's top margin at the read window's vertical centre means a
            // translate of minus a line's offset brings that line to the centre.
            double centerY = VisualTreeHelper.GetOffset(readWindow).Y + (readWindow.ActualHeight / 2);
            var newMargin = scriptStack.Margin;
            newMargin.Top = centerY;
            scriptStack.Margin = newMargin;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            // The stack is laid out 200 units wide and scaled to the available width, so 600 units
            // gives a scale of 3 and the text wraps the same way at any size.
            var availableWidth = overlayGrid.ActualWidth - (scriptStack.Margin.Left + scriptStack.Margin.Right);
            var scaleTo = availableWidth / FixedTextWidth;
            scriptStack.Width = FixedTextWidth;
            ((ScaleTransform)((TransformGroup)scriptStack.RenderTransform).Children[1]).ScaleX = scaleTo;
            ((ScaleTransform)((TransformGroup)scriptStack.RenderTransform).Children[1]).ScaleY = scaleTo;
            // The row holds 2.5 lines at the scaled font size plus the stroke on both edges; at
            // size 13.3 and scale 3, that is 100 plus two strokes.
            overlayGrid.RowDefinitions[1].Height = new GridLength(LinesInReadWindow * fontSize * scaleTo + (2 * readWindow.StrokeThickness));
        }

        /// <summary>
        /// Pairs a slide's title and content boxes with the line measurements that time their
        /// scroll.
        /// </summary>
        private class Slide {
            public TextBox TitleBlock { get; private set; }
            public TextBox ContentBlock { get; private set; }
            public IList<LineDefinition> LineDefinitions {
                get { return lineDefinitions; }
            }
            private List<LineDefinition> lineDefinitions = new List<LineDefinition>();
            public Slide(TextBox titleBlock, TextBox contentBlock) {
                TitleBlock = titleBlock;
                ContentBlock = contentBlock;
            }
        }

        /// <summary>
        /// One scrolled line: its top offset within the stack, the height it scrolls through, and
        /// the character count that sets its duration.
        /// </summary>
        private class LineDefinition {
            public double OffsetY { get; set; }
            public double Height { get; set; }
            public int Length { get; set; }
            public LineDefinition(double offsetY, double height, int length) {
                OffsetY = offsetY;
                Height = height;
                Length = length;
            }
        }
    }
}
