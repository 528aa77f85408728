namespace SollaZa.Model.Commands
{
    /// <summary>
    /// An undoable change of the document. Execute also serves as redo, so a command keeps what
    /// it replaced when it runs.
    /// </summary>
    public abstract class Command
    {
        public abstract void Execute();
        public abstract void Undo();
    }
}
