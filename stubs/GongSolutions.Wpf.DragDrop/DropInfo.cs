// Stand-in for GongSolutions.Wpf.DragDrop.DropInfo: the dragged data and the index in the target
// ItemsControl where it would be inserted; the drop handler sets the effects and adorner type.
using System;
using System.Windows;
using System.Windows.Controls;

namespace GongSolutions.Wpf.DragDrop
{
    public class DropInfo
    {
        internal DropInfo(ItemsControl target, DragEventArgs e, string format)
        {
            Data = e.Data.GetDataPresent(format) ? e.Data.GetData(format) : e.Data;
            TargetControl = target;
            InsertIndex = target.Items.Count;

            var hit = target.InputHitTest(e.GetPosition(target)) as DependencyObject;
            var container = hit == null ? null : ItemsControl.ContainerFromElement(target, hit) as FrameworkElement;
            if (container != null)
            {
                Horizontal = Panels.IsHorizontal(container);
                Point p = e.GetPosition(container);
                bool after = Horizontal ? p.X > container.ActualWidth / 2 : p.Y > container.ActualHeight / 2;
                InsertIndex = target.ItemContainerGenerator.IndexFromContainer(container) + (after ? 1 : 0);
            }
        }

        public object Data { get; private set; }
        public int InsertIndex { get; private set; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }

        internal ItemsControl TargetControl { get; private set; }
        internal bool Horizontal { get; private set; }
    }
}
