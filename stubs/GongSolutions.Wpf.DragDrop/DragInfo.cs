// Stand-in for GongSolutions.Wpf.DragDrop.DragInfo: the item a drag starts on; the drag handler
// sets the data to carry and the allowed effects.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public class DragInfo
    {
        internal DragInfo(object sourceItem)
        {
            SourceItem = sourceItem;
        }

        public object SourceItem { get; private set; }
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
    }
}
