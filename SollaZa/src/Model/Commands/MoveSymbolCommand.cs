using System.Windows;
using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class MoveSymbolCommand : Command
    {
        private SymbolInstance instance;
        private Point newPosition;
        private Point oldPosition;

        public MoveSymbolCommand(SymbolInstance instance, Point newPosition)
        {
            this.instance = instance;
            this.newPosition = newPosition;
        }

        public override void Execute()
        {
            oldPosition = instance.Position;
            instance.Position = newPosition;
        }

        public override void Undo()
        {
            instance.Position = oldPosition;
        }
    }
}
