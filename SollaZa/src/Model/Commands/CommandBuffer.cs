using System;
using System.Collections.Generic;

namespace SollaZa.Model.Commands
{
    /// <summary>
    /// The undo and redo history. Each undo step holds one or more commands: an Apply outside a
    /// block is a step of its own, the commands applied between BeginBlock and EndBlock form one
    /// step, and AppendBlock reopens the last step so that the next Apply joins it.
    /// </summary>
    public class CommandBuffer
    {
        private Stack<List<Command>> undoSteps = new Stack<List<Command>>();
        private Stack<List<Command>> redoSteps = new Stack<List<Command>>();
        // The step Apply adds to while a block is open, null outside a block. A new block goes on
        // the undo stack with its first command, so an empty block leaves no step.
        private List<Command> openBlock;

        public event EventHandler UndoRedoCompleted;

        /// <summary>
        /// Raised after Apply, Undo and Redo: the document has changed.
        /// </summary>
        public event EventHandler Changed;

        public bool CanUndo
        {
            get { return undoSteps.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoSteps.Count > 0; }
        }

        public void Apply(Command command)
        {
            command.Execute();
            redoSteps.Clear();
            if (openBlock == null)
            {
                undoSteps.Push(new List<Command> { command });
            }
            else
            {
                if (openBlock.Count == 0)
                {
                    undoSteps.Push(openBlock);
                }
                openBlock.Add(command);
            }
            OnChanged();
        }

        /// <summary>
        /// The last command of the last undo step, or null when there is none.
        /// </summary>
        public Command Peek()
        {
            if (undoSteps.Count == 0)
            {
                return null;
            }
            List<Command> step = undoSteps.Peek();
            return step[step.Count - 1];
        }

        public void BeginBlock()
        {
            openBlock = new List<Command>();
        }

        public void AppendBlock()
        {
            openBlock = undoSteps.Count > 0 ? undoSteps.Peek() : new List<Command>();
        }

        public void EndBlock()
        {
            openBlock = null;
        }

        public void Undo()
        {
            openBlock = null;
            if (!CanUndo)
            {
                return;
            }
            List<Command> step = undoSteps.Pop();
            for (int i = step.Count - 1; i >= 0; i--)
            {
                step[i].Undo();
            }
            redoSteps.Push(step);
            OnUndoRedoCompleted();
        }

        public void Redo()
        {
            openBlock = null;
            if (!CanRedo)
            {
                return;
            }
            List<Command> step = redoSteps.Pop();
            foreach (Command command in step)
            {
                command.Execute();
            }
            undoSteps.Push(step);
            OnUndoRedoCompleted();
        }

        /// <summary>
        /// Forgets the history, for a project that was just opened or made.
        /// </summary>
        public void Clear()
        {
            undoSteps.Clear();
            redoSteps.Clear();
            openBlock = null;
        }

        private void OnUndoRedoCompleted()
        {
            if (UndoRedoCompleted != null)
            {
                UndoRedoCompleted(this, EventArgs.Empty);
            }
            OnChanged();
        }

        private void OnChanged()
        {
            if (Changed != null)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }
}
