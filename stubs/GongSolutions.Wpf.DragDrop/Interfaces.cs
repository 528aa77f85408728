// Stand-in for GongSolutions.Wpf.DragDrop's handler interfaces, as SollaZa's MainWindowViewModel
// implements them.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }

    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);
        void Drop(DropInfo dropInfo);
    }
}
