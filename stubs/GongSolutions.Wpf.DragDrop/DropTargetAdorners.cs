// Stand-in for GongSolutions.Wpf.DragDrop's drop target adorners: a line drawn in the target
// ItemsControl where the dragged item would be inserted.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DropTargetAdorners
    {
        public static Type Insert { get { return typeof(DropTargetInsertionAdorner); } }
    }

    public class DropTargetInsertionAdorner : Adorner
    {
        private static readonly Pen LinePen = new Pen(Brushes.Gray, 2);

        public DropTargetInsertionAdorner(UIElement adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }

        internal DropInfo DropInfo { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            ItemsControl target = DropInfo.TargetControl;
            int count = target.Items.Count;
            if (count == 0)
            {
                return;
            }
            bool atEnd = DropInfo.InsertIndex >= count;
            var container = target.ItemContainerGenerator.ContainerFromIndex(atEnd ? count - 1 : DropInfo.InsertIndex) as FrameworkElement;
            if (container == null || !container.IsDescendantOf(target))
            {
                return;
            }
            bool horizontal = Panels.IsHorizontal(container);
            Rect r = container.TransformToAncestor(target).TransformBounds(new Rect(container.RenderSize));
            if (horizontal)
            {
                double x = atEnd ? r.Right : r.Left;
                drawingContext.DrawLine(LinePen, new Point(x, r.Top), new Point(x, r.Bottom));
            }
            else
            {
                double y = atEnd ? r.Bottom : r.Top;
                drawingContext.DrawLine(LinePen, new Point(r.Left, y), new Point(r.Right, y));
            }
        }
    }

    internal static class Panels
    {
        /// <summary>True when the panel holding the item container lays items out left to right.</summary>
        public static bool IsHorizontal(FrameworkElement container)
        {
            DependencyObject panel = VisualTreeHelper.GetParent(container);
            if (panel is StackPanel)
                return ((StackPanel)panel).Orientation == Orientation.Horizontal;
            if (panel is VirtualizingStackPanel)
                return ((VirtualizingStackPanel)panel).Orientation == Orientation.Horizontal;
            if (panel is WrapPanel)
                return ((WrapPanel)panel).Orientation == Orientation.Horizontal;
            return false;
        }
    }
}
