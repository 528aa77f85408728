// Stand-in for GongSolutions.Wpf.DragDrop.DragDrop: attached properties that put drag and drop on an
// ItemsControl. A drag started on an item asks the DragHandler (IDragSource) what to carry; while
// over a drop target the DropHandler (IDropTarget) is asked for the effects and gets the drop.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";

        private static Point? dragStart;
        private static object dragItem;
        private static DropTargetInsertionAdorner adorner;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(object), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(object), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static object GetDragHandler(UIElement target) { return target.GetValue(DragHandlerProperty); }
        public static void SetDragHandler(UIElement target, object value) { target.SetValue(DragHandlerProperty, value); }
        public static object GetDropHandler(UIElement target) { return target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, object value) { target.SetValue(DropHandlerProperty, value); }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            element.PreviewMouseLeftButtonUp -= DragSource_PreviewMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
                element.PreviewMouseLeftButtonUp += DragSource_PreviewMouseLeftButtonUp;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.DragEnter -= DropTarget_DragOver;
            element.DragOver -= DropTarget_DragOver;
            element.DragLeave -= DropTarget_DragLeave;
            element.Drop -= DropTarget_Drop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.DragEnter += DropTarget_DragOver;
                element.DragOver += DropTarget_DragOver;
                element.DragLeave += DropTarget_DragLeave;
                element.Drop += DropTarget_Drop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            var hit = e.OriginalSource as DependencyObject;
            var container = itemsControl == null || hit == null ? null : ItemsControl.ContainerFromElement(itemsControl, hit);
            dragItem = container == null ? null : itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            dragStart = dragItem == null || dragItem == DependencyProperty.UnsetValue ? (Point?)null : e.GetPosition((IInputElement)sender);
        }

        private static void DragSource_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dragStart = null;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            Vector moved = e.GetPosition((IInputElement)sender) - dragStart.Value;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            dragStart = null;

            var handler = GetDragHandler((UIElement)sender) as IDragSource;
            // Without a DragHandler no drag starts here, unlike GongSolutions, which falls back to
            // its default drag handler.
            if (handler == null)
            {
                return;
            }
            var dragInfo = new DragInfo(dragItem);
            handler.StartDrag(dragInfo);
            if (dragInfo.Data != null && dragInfo.Effects != DragDropEffects.None)
            {
                System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(DataFormat, dragInfo.Data), dragInfo.Effects);
            }
        }

        private static void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            var itemsControl = sender as ItemsControl;
            var handler = GetDropHandler((UIElement)sender) as IDropTarget;
            e.Handled = true;
            // Without a DropHandler the drop is refused here, unlike GongSolutions, which falls
            // back to its default drop handler.
            if (itemsControl == null || handler == null)
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            var dropInfo = new DropInfo(itemsControl, e, DataFormat);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;

            if (dropInfo.DropTargetAdorner == null)
            {
                RemoveAdorner();
                return;
            }
            if (adorner == null || adorner.GetType() != dropInfo.DropTargetAdorner || adorner.AdornedElement != itemsControl)
            {
                RemoveAdorner();
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(itemsControl);
                if (layer == null)
                {
                    return;
                }
                adorner = (DropTargetInsertionAdorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, itemsControl);
                adorner.DropInfo = dropInfo;
                layer.Add(adorner);
            }
            adorner.DropInfo = dropInfo;
            adorner.InvalidateVisual();
        }

        private static void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            // Leaving one item for another inside the target also raises DragLeave.
            var element = sender as FrameworkElement;
            Point p = e.GetPosition((IInputElement)sender);
            if (element == null || p.X < 0 || p.Y < 0 || p.X >= element.ActualWidth || p.Y >= element.ActualHeight)
            {
                RemoveAdorner();
            }
            e.Handled = true;
        }

        private static void DropTarget_Drop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var itemsControl = sender as ItemsControl;
            var handler = GetDropHandler((UIElement)sender) as IDropTarget;
            e.Handled = true;
            if (itemsControl == null || handler == null)
            {
                return;
            }
            var dropInfo = new DropInfo(itemsControl, e, DataFormat);
            handler.Drop(dropInfo);
        }

        private static void RemoveAdorner()
        {
            if (adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (layer != null)
                {
                    layer.Remove(adorner);
                }
                adorner = null;
            }
        }
    }
}
