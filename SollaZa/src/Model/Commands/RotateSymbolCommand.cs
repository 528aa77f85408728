using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class RotateSymbolCommand : Command
    {
        private SymbolInstance instance;
        private double oldAngle;
        private double newAngle;

        public RotateSymbolCommand(SymbolInstance instance, double oldAngle, double newAngle)
        {
            this.instance = instance;
            this.oldAngle = oldAngle;
            this.newAngle = newAngle;
        }

        public override void Execute()
        {
            instance.Angle = newAngle;
        }

        public override void Undo()
        {
            instance.Angle = oldAngle;
        }
    }
}
