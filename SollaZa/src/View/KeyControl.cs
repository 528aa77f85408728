/*
 * A WPF control for entering a key as four groups of up to four letters or digits, shown as four
 * borderless text boxes with gray dashes between them in a horizontal panel. The constructor
 * builds the panel, and OnApplyTemplate puts it into the template's PART_ContentHost. Preview
 * handlers filter the input and move the caret between boxes on Backspace, Left and Right. The
 * text-changed handler advances focus when a group fills, uppercases the box and raises
 * KeyTextChanged. KeyText joins the four boxes' text without separators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SollaZa.View
{
    public class KeyControl : Control
    {
        /// <summary>
        /// Holds the boxes and dashes; it is created in the constructor but appears on screen only
        /// after OnApplyTemplate puts it into the template's content host.
        /// </summary>
        private StackPanel content;
        /// <summary>
        /// True only while block_TextChanged rewrites a box to uppercase.
        /// </summary>
        private bool inTextChanged;
        /// <summary>
        /// The input boxes in left-to-right order; their list indices drive every focus move
        /// between neighbours.
        /// </summary>
        private List<TextBox> textBlocks = new List<TextBox>();

        /// <summary>
        /// Joins the boxes in order with no dash, so "AB12", "CD34", "", "" gives "AB12CD34"; empty
        /// groups add nothing, so the result alone does not show which group a character came from.
        /// </summary>
        public string KeyText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (var v in textBlocks)
                {
                    sb.Append(v.Text);
                }
                return sb.ToString();
            }
        }

        public event EventHandler KeyTextChanged;

        /// <summary>
        /// Points the default style key at this type so the theme style, which supplies the
        /// PART_ContentHost part, is applied.
        /// </summary>
        static KeyControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(KeyControl), new FrameworkPropertyMetadata(typeof(KeyControl)));
        }

        public KeyControl()
        {
            content = new StackPanel();
            content.Orientation = Orientation.Horizontal;

            // A dash follows every box except the last, so four boxes give three dashes.
            int blocks = 4;
            for (int i = 0; i < blocks; ++i)
            {
                var block = new TextBox();
                block.BorderThickness = new Thickness(0); block.Background = null;
                // Caps each group at four characters; block_TextChanged moves focus on when a
                // change reaches the fourth position.
                block.MaxLength = 4;
                block.TextChanged += block_TextChanged;
                block.PreviewKeyDown += block_PreviewKeyDown;
                block.PreviewTextInput += block_PreviewTextInput;
                block.Width = 36;
                if (i == 0)
                {
                    // Only the first box gets a left margin.
                    block.Margin = new Thickness(4, 0, 0, 0);
                }
                content.Children.Add(block);
                textBlocks.Add(block);
                if (i != blocks - 1)
                {
                    var dash = new Label();
                    // The negative top margin raises the dash to line up with the box text.
                    dash.Margin = new Thickness(0, -6, 0, 0);
                    dash.Content = "-";
                    dash.FontFamily = new System.Windows.Media.FontFamily("Segoe UI");
                    dash.FontSize = 12;
                    dash.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
                    content.Children.Add(dash);
                }
            }
        }

        private void block_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var s = e.Text;
            foreach (var c in s)
            {
                // One character that is not a letter or digit rejects the whole composition, so
                // input "A-" inserts nothing at all.
                if(!Char.IsLetterOrDigit(c))
                {
                    e.Handled = true;
                }
            }
        }

        private void block_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space is blocked at key level as well, and this check runs before the navigation
            // checks below.
            if (e.Key == System.Windows.Input.Key.Space)
                e.Handled = true;

            // Backspace in an empty box deletes the last character of the previous box and puts
            // the caret at its end; in the first box nothing is handled, and the default Backspace
            // on empty text does nothing.
            if (e.Key == System.Windows.Input.Key.Back && (sender as TextBox).Text == "")
            {
                var index = textBlocks.IndexOf(sender as TextBox);
                if(index > 0)
                {
                    var last = textBlocks[index - 1];
                    var text = last.Text;
                    if (text.Length > 0)
                        text = text.Substring(0, text.Length - 1);

                    last.Text = text;
                    last.Focus();
                    last.SelectionStart = last.Text.Length;
                    e.Handled = true;
                }
            } else if(e.Key == System.Windows.Input.Key.Left && (sender as TextBox).SelectionStart == 0)
            {
                var index = textBlocks.IndexOf(sender as TextBox);
                if(index > 0)
                {
                    var last = textBlocks[index - 1];
                    last.Focus();
                    last.SelectionStart = last.Text.Length;
                    e.Handled = true;
                }
            } else if(e.Key == System.Windows.Input.Key.Right && (sender as TextBox).SelectionStart == (sender as TextBox).Text.Length)
            {
                var index = textBlocks.IndexOf(sender as TextBox);
                if (index < textBlocks.Count - 1)
                {
                    var next = textBlocks[index + 1];
                    next.Focus();
                    next.SelectionStart = 0;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Runs for user edits and again for the uppercase rewrite below; the inTextChanged flag
        /// stops that rewrite from recursing or moving the focus.
        /// </summary>
        private void block_TextChanged(object sender, TextChangedEventArgs e)
        {
            var src = sender as TextBox;
            var index = textBlocks.IndexOf(src);
            if(index < textBlocks.Count - 1 && !inTextChanged)
            {
                foreach(var c in e.Changes)
                {
                    // A change that ends at or past the fourth position moves focus to the next
                    // box, e.g. typing a fourth character at offset 3 with AddedLength 1 gives 4;
                    // the last box is excluded by the index check above.
                    if(c.Offset + c.AddedLength >= 4)
                    {
                        textBlocks[index + 1].Focus();
                        break;
                    }
                }
            }

            if (!inTextChanged)
            {
                inTextChanged = true;
                // Setting Text resets the caret, so selection start and length are saved and put
                // back after the uppercase rewrite.
                var selStart = src.SelectionStart;
                var selLength = src.SelectionLength;
                src.Text = src.Text.ToUpper();
                src.SelectionStart = selStart;
                src.SelectionLength = selLength;
                inTextChanged = false;
            }

            // Raised at the end of every invocation, the nested one for the uppercase rewrite
            // included, with null event args.
            if (KeyTextChanged != null)
            {
                KeyTextChanged(this, null);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Only an exact ScrollViewer or a Decorator can host the panel; any other part, or a
            // ScrollViewer subclass, leaves the key boxes off screen.
            var contentHost = Template.FindName("PART_ContentHost", this);
            if(contentHost != null)
            {
                if(contentHost.GetType() == typeof(ScrollViewer))
                {
                    var scroller = contentHost as ScrollViewer;
                    // Horizontal scrolling stays possible with the bar hidden, and vertical
                    // scrolling is turned off.
                    scroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
                    scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    scroller.Content = content;
                } else if(contentHost is Decorator)
                {
                    (contentHost as Decorator).Child = content;
                }
            }
        }
    }
}
