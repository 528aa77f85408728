using System.Windows.Controls;

namespace SollaZa.View
{
    /// <summary>
    /// A TextBox without its own undo, so Undo and Redo route on to the command buffer's bindings.
    /// </summary>
    public class TextBoxNoUndo : TextBox
    {
        public TextBoxNoUndo()
        {
            IsUndoEnabled = false;
        }
    }
}
