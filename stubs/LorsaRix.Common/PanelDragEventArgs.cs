// Stand-in for LorsaRix.Dialogs.PanelDragEventArgs (the maker's shared library): what a drag on a
// panel did to an element; an index that does not apply is -1.
using System;
using System.Windows;

namespace LorsaRix.Dialogs
{
    public class PanelDragEventArgs : EventArgs
    {
        private PanelDragEventArgs(UIElement element, int oldIndex, int newIndex)
        {
            Element = element;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public UIElement Element { get; private set; }
        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }

        public static PanelDragEventArgs CreateMove(UIElement element, int oldIndex, int newIndex)
        {
            return new PanelDragEventArgs(element, oldIndex, newIndex);
        }

        public static PanelDragEventArgs CreateRemove(UIElement element, int oldIndex)
        {
            return new PanelDragEventArgs(element, oldIndex, -1);
        }

        public static PanelDragEventArgs CreateAdd(UIElement element, int newIndex)
        {
            return new PanelDragEventArgs(element, -1, newIndex);
        }
    }
}
