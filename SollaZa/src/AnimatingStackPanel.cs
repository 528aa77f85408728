/*
 * Lays its children out in one horizontal row of equal 4:3 slots sized from the panel's own
 * height, and lets the user reorder, drop in or drag out items with the left mouse button. Preview
 * mouse handlers drive a three-state machine: a press on a child sets Clicked, moving past the
 * dead zone calls BeginDrag, which takes the element out of Children, captures the mouse and shows
 * an image of the element as the window cursor. During the drag a red placeholder follows the
 * pointer between slots, and on release EndDrag puts the element where the placeholder sits and
 * raises a move, add or remove event. MeasureOverride caches the slot size that hit testing,
 * arranging and OnRender all reuse, so those rely on a measure pass having run.
 */
namespace SollaZa
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Effects;

    using LorsaRix.Dialogs;

    /// <summary>
    /// Children are not sized by their own desired size; every child gets the same slot, and
    /// ArrangeOverride animates position changes.
    /// </summary>
    public class AnimatingStackPanel : System.Windows.Controls.Panel
    {
        /// <summary>
        /// Duration of the slide each child makes from its old position to its new slot in
        /// ArrangeOverride.
        /// </summary>
        private readonly TimeSpan AnimationLength = TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Horizontal space after every slot; layout, IndexAt, ClosestGap and OnRender must all use
        /// the same value or hit positions drift from what is drawn.
        /// </summary>
        private const double ElementGap = 15;
        /// <summary>
        /// Pointer travel from the press point, in device-independent units, before a click turns
        /// into a drag; compared squared in the move handler.
        /// </summary>
        private const double DefaultDragDeadZone = 30;

        private enum DraggingState
        {
            None,
            Clicked,
            Dragging
        }

        /// <summary>
        /// Marks the drop slot while dragging; whether it is in Children when the drag ends decides
        /// if and where the element is dropped.
        /// </summary>
        private System.Windows.Controls.Border placeholder = new Border();

        private DraggingState draggingState;
        /// <summary>
        /// Together with the placeholder's presence at release, picks which of the three drop
        /// events EndDrag raises.
        /// </summary>
        private bool dragStartedInside;
        /// <summary>
        /// Only meaningful when dragStartedInside is true.
        /// </summary>
        private int dragStartIndex;

        private UIElement clickedElement;
        private UIElement draggingElement;
        private Cursor dragCursor;
        private System.Windows.Point clickPos;

        /// <summary>
        /// Set in MeasureOverride; until a measure pass runs these stay zero and every X maps to
        /// slot 0.
        /// </summary>
        private double elementHeight;
        private double elementWidth;

        private int? gapHighlight;
        private bool draggingEnabled = true;

        public double DragDeadZone { get; private set; }

        /// <summary>
        /// Spare space of one slot width kept at the end of the row.
        /// </summary>
        public double EndPadding
        {
            get { return elementWidth; }
        }

        /// <summary>
        /// Turning this off stops new presses and drags from starting, but the mouse move handler
        /// does not check it, so a drag already under way continues.
        /// </summary>
        public bool IsDraggingEnabled
        {
            get { return draggingEnabled; }
            set
            {
                if (value != draggingEnabled)
                {
                    draggingEnabled = value;
                }
            }
        }

        /// <summary>
        /// Setting this redraws the panel so OnRender moves or removes the gap bar.
        /// </summary>
        public int? GapHighlight
        {
            get { return gapHighlight; }
            set
            {
                gapHighlight = value;
                InvalidateVisual();
            }
        }

        public event EventHandler<PanelDragEventArgs> DropItemAdded;

        public event EventHandler<PanelDragEventArgs> DropItemMoved;

        public event EventHandler<PanelDragEventArgs> DropItemRemoved;

        /// <summary>
        /// Points the default style key at this type so a theme style for it can apply.
        /// </summary>
        static AnimatingStackPanel()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
             typeof(AnimatingStackPanel),
             new FrameworkPropertyMetadata(typeof(AnimatingStackPanel)));
        }
        
        public AnimatingStackPanel()
        {
            DragDeadZone = DefaultDragDeadZone;

            PreviewMouseDown += AnimatingStackPanel_PreviewMouseDown;
            PreviewMouseUp += AnimatingStackPanel_PreviewMouseUp;
            PreviewMouseMove += AnimatingStackPanel_PreviewMouseMove;

            placeholder.BorderThickness = new Thickness(3);
            placeholder.BorderBrush = new SolidColorBrush(Colors.Red);
        }

        /// <summary>
        /// Also callable from outside with an element that is not a child, which makes the drop
        /// raise DropItemAdded instead of a move. The placeholder is not inserted here; it appears
        /// on the first mouse move inside the panel.
        /// </summary>
        public void BeginDrag(UIElement element)
        {
            if (draggingState == DraggingState.Dragging)
                EndDrag();

            if (draggingEnabled)
            {
                draggingState = DraggingState.Dragging;
                dragStartedInside = Children.Contains(element);

                if (dragStartedInside)
                    dragStartIndex = Children.IndexOf(element);

                if (Children.Contains(element))
                    Children.Remove(element);

                // Same 4:3 slot as MeasureOverride, e.g. a panel 90 high gives a 120 by 90 slot.
                double aspect = 4.0 / 3.0;

                double elemWidth = (ActualHeight * aspect);
                double elemHeight = ActualHeight;

                placeholder.Width = elemWidth;
                placeholder.Height = elemHeight;

                draggingElement = element;
                // Capture keeps moves and the release reaching the preview handlers even when the
                // pointer leaves the panel.
                this.CaptureMouse();


                // Laying the element out at the slot size first makes the cursor image match the
                // slot it came from.
                element.Measure(new Size(elemWidth, elemHeight));
                element.Arrange(new Rect(0, 0, elemWidth, elemHeight));

                // Render the element to use as the mouse cursor
                BitmapSource elementBmp = RenderElement(element, elemWidth, elemHeight);

                using (var cursorBitmap = LorsaRix.Common.DrawingUtil.ToBitmap(elementBmp))
                    dragCursor = CursorBuilder.FromBitmap(cursorBitmap);

                Application.Current.MainWindow.Cursor = dragCursor;

                // The removed child and the Dragging state change the width MeasureOverride
                // returns.
                this.InvalidateMeasure();
            }
        }

        /// <summary>
        /// Inside with placeholder raises a move from dragStartIndex to the placeholder index;
        /// inside without it raises a remove and the element stays out of Children; outside with it
        /// raises an add; outside without it raises nothing.
        /// </summary>
        private void EndDrag()
        {
            if (draggingState != DraggingState.Dragging)
                return;

            draggingState = DraggingState.None;
            bool placeholderExists = Children.Contains(placeholder);

            int dropIndex = -1;
            if (placeholderExists)
            {
                dropIndex = Children.IndexOf(placeholder);
                Children.Remove(placeholder);
                // Clearing the transform makes ArrangeOverride create a fresh one and start the
                // element directly in its slot instead of sliding from an old position.
                draggingElement.RenderTransform = null;
                Children.Insert(dropIndex, draggingElement);
            }

            this.ReleaseMouseCapture();
            Application.Current.MainWindow.Cursor = Cursors.Arrow;
            dragCursor?.Dispose();

            this.InvalidateMeasure();

            if (dragStartedInside && placeholderExists)
            {
                if (DropItemMoved != null)
                    DropItemMoved(this, PanelDragEventArgs.CreateMove(draggingElement, dragStartIndex, dropIndex));
            }
            else if (dragStartedInside && !placeholderExists)
            {
                if (DropItemRemoved != null)
                    DropItemRemoved(this, PanelDragEventArgs.CreateRemove(draggingElement, dragStartIndex));
            }
            else if (!dragStartedInside && placeholderExists)
            {
                if (DropItemAdded != null)
                    DropItemAdded(this, PanelDragEventArgs.CreateAdd(draggingElement, dropIndex));
            }

            // Cleared only after the events so handlers can still read the element.
            draggingElement = null;
        }

        /// <summary>
        /// Renders at 96 dpi so one pixel equals one device-independent unit, rounding sizes up,
        /// e.g. 120.4 wide becomes 121 pixels.
        /// </summary>
        private static BitmapSource RenderElement(UIElement element, double width, double height)
        {
            double dpi = 96;

            int elemWidth = (int)Math.Ceiling(width);
            int elemHeight = (int)Math.Ceiling(height);

            // Resize the thumbnail
            double oldWidth = 0;
            double oldHeight = 0;
            FrameworkElement fe = null;

            if (element is FrameworkElement)
            {
                fe = element as FrameworkElement;
                oldWidth = fe.Width;
                oldHeight = fe.Height;

                fe.Width = elemWidth;
                fe.Height = elemHeight;
            }

            element.UpdateLayout();
            element.Measure(new Size(elemWidth, elemHeight));
            element.Arrange(new Rect(0, 0, elemWidth, elemHeight));

            // Render the element
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(element);
                dc.DrawRectangle(vb, null, new Rect(new System.Windows.Point(), new Size(elemWidth, elemHeight)));
            }
            // Opacity is forced to 1 just for the render so a faded element still gives an opaque
            // image, then restored.
            RenderTargetBitmap bmp = new RenderTargetBitmap(elemWidth, elemHeight, dpi, dpi, PixelFormats.Pbgra32);

            // Save and change the opacity before rendering
            double oldOpacity = element.Opacity;
            element.Opacity = 1;

            bmp.Render(dv);

            // Reset the values
            element.Opacity = oldOpacity;
            if (fe != null)
            {
                // Restoring the Width and Height read earlier keeps an auto-sized element (NaN)
                // auto-sized.
                fe.Width = oldWidth;
                fe.Height = oldHeight;
            }

            return bmp;
        }

        /// <summary>
        /// Hit-tests children in order and takes the first hit; marking the event handled keeps the
        /// press from reaching the child itself. Other buttons are ignored.
        /// </summary>
        private void AnimatingStackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!draggingEnabled || e.ChangedButton != MouseButton.Left)
                return;

            clickedElement = null;
            foreach (UIElement element in Children)
            {
                HitTestResult result = VisualTreeHelper.HitTest(element,
                    e.GetPosition(element));

                if (result != null)
                {
                    clickedElement = element;
                    clickPos = e.GetPosition(this);

                    draggingState = DraggingState.Clicked;

                    e.Handled = true;
                    break;
                }
            }
        }

        /// <summary>
        /// A release while only Clicked means the pointer never left the dead zone, so it is
        /// treated as a plain click and no drag starts.
        /// </summary>
        private void AnimatingStackPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            if (draggingState == DraggingState.Dragging)
            {
                EndDrag();
            }
            else if (draggingState == DraggingState.Clicked)
            {
                draggingState = DraggingState.None;
            }
        }

        /// <summary>
        /// Compares squared distances, e.g. a move of 18 by 24 gives 324 + 576 = 900 = 30², which
        /// starts the drag.
        /// </summary>
        private void AnimatingStackPanel_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (draggingState == DraggingState.Clicked)
            {
                Point pos = e.GetPosition(this);
                double diffX = pos.X - clickPos.X;
                double diffY = pos.Y - clickPos.Y;

                double distance = diffX * diffX + diffY * diffY;
                if (distance >= DragDeadZone * DragDeadZone)
                {
                    BeginDrag(clickedElement);
                }

                return;
            }
            else if (draggingState != DraggingState.Dragging)
            {
                return;
            }

            Point mousePos = e.GetPosition(this);

            // Leaving the panel's vertical bounds removes the placeholder, so releasing there
            // drops nothing in this panel.
            if (mousePos.Y >= 0 && mousePos.Y <= ActualHeight)
            {
                int hoverIndex = IndexAt(mousePos);

                int placeholderIndex = Children.IndexOf(placeholder);

                // The placeholder is only moved when the hovered slot changes, which avoids a new
                // layout on every mouse move.
                if (hoverIndex != placeholderIndex)
                {
                    Children.Remove(placeholder);
                    if (hoverIndex < 0)
                        Children.Add(placeholder);
                    else
                        Children.Insert(hoverIndex, placeholder);

                    // Draws the placeholder above its siblings.
                    SetZIndex(placeholder, 10);
                }
            }
            else
            {
                if (Children.Contains(placeholder))
                    Children.Remove(placeholder);
            }
        }

        /// <summary>
        /// Walks slots left to right and returns the first whose right edge is past X, so a point
        /// in a gap belongs to the next slot. With width 120 and gap 15, X = 130 is past slot 0's
        /// edge at 120 and inside slot 1's range up to 255, giving 1.
        /// </summary>
        private int IndexAt(Point position)
        {
            if (this.Children.Count == 0)
            {
                return 0;
            }
            
            int index = 0;
            double elemFrom = 0;

            foreach (UIElement element in Children)
            {
                if (elemFrom + elementWidth > position.X)
                {
                    return index;
                }

                index++;
                elemFrom += elementWidth;
                elemFrom += ElementGap;
            }
                
            // Past every slot the result is the end; one is taken off when the placeholder is
            // counted among the children.
            index = Children.Count;

            if (Children.Contains(placeholder))
                index--;     // Compensate for the placeholder

            return index;
        }

        /// <summary>
        /// Like IndexAt but compares with each slot's midpoint, so it returns the nearest gap: with
        /// width 120, X = 50 gives 0 and X = 70 gives 1.
        /// </summary>
        public int ClosestGap(Point position)
        {
            if (Children.Count == 0)
                return 0;

            int index = 0;
            double elemFrom = 0;

            foreach (UIElement element in Children)
            {
                if (elemFrom + (elementWidth / 2) > position.X)
                    return index;

                index++;
                elemFrom += elementWidth;
                elemFrom += ElementGap;
            }

            index = Children.Count;

            if (Children.Contains(placeholder))
                index--;     // Compensate for the placeholder

            return index;
        }

        /// <summary>
        /// The slot size comes from ActualHeight of the previous layout, not from availableSize.
        /// Each child adds a slot plus a gap, e.g. height 90, three children, no drag: 3 × 135 +
        /// 120 = 525.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size infinity = new Size(
                double.PositiveInfinity,
                double.PositiveInfinity
           );

            double panelWidth = 0;
            double panelHeight = 0;

            elementHeight = double.IsNaN(this.ActualHeight) ? 0 : this.ActualHeight;
            elementWidth = elementHeight * 4.0 / 3.0;

            foreach (UIElement element in Children)
            {
                element.Measure(new Size(elementWidth, elementHeight));

                panelWidth += elementWidth;
                panelHeight = Math.Max(panelHeight, elementHeight);
                panelWidth += ElementGap;
            }

            // These cases keep the width unchanged through a drag: an inside drag without
            // placeholder has n − 1 children plus 120 + 15 + 120, equal to n × 135 + 120; an
            // outside drag with placeholder has (n + 1) × 135 − 15, the same value.
            if (draggingState != DraggingState.Dragging)
            {
                panelWidth += EndPadding;
            }
            else
            {
                if (!dragStartedInside && !Children.Contains(placeholder))
                    panelWidth += EndPadding;

                if (!dragStartedInside && Children.Contains(placeholder))
                    panelWidth -= ElementGap;
                else if (dragStartedInside && Children.Contains(placeholder))
                    panelWidth += EndPadding;
                else if (dragStartedInside && !Children.Contains(placeholder))
                    panelWidth += EndPadding + ElementGap + elementWidth;
            }

            return new Size
            {
                Width = panelWidth,
                Height = panelHeight
            };
        }

        /// <summary>
        /// Each child is arranged at its new slot, then its TranslateTransform animates from the
        /// old visual position minus the new slot down to 0, so it appears to slide; e.g. moving
        /// from 135 to 0 starts at 135. Compose hands off a slide already running, and the
        /// placeholder jumps without animation.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.Children == null || this.Children.Count == 0)
                return finalSize;

            double pos = 0;

            foreach (UIElement uiElem in Children)
            {
                // Read before Arrange, so this is the child's previous layout offset.
                Vector offset = VisualTreeHelper.GetOffset(uiElem);
                TranslateTransform transform = uiElem.RenderTransform as TranslateTransform;
                if (transform == null)
                {
                    uiElem.RenderTransform = transform = new TranslateTransform();
                    offset.X = pos;
                }

                uiElem.Arrange(new Rect(pos, 0, elementWidth, elementHeight));

                if (uiElem != placeholder)
                {
                    transform.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(
                         offset.X + transform.X - pos,
                         0,
                         AnimationLength
                    ), HandoffBehavior.Compose);
                }

                pos += elementWidth;
                pos += ElementGap;
            }

            return finalSize;
        }

        /// <summary>
        /// Draws a 4-wide bar centred in the gap before slot index: with width 120 and gap 15,
        /// index 1 gives 135 − 7.5 = 127.5, between 120 and 135.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (gapHighlight.HasValue)
            {
                int index = gapHighlight.Value;
                double x = (elementWidth + ElementGap) * index - (ElementGap / 2);
                double width = 4;
                Brush brush = new SolidColorBrush(Colors.WhiteSmoke);
                dc.DrawRectangle(brush, null, new Rect(x - (width / 2), 0, width, ActualHeight));
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }
    }
}
