using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class SetSymbolScaleCommand : Command
    {
        private Map map;
        private double scale;
        private double oldScale;

        public SetSymbolScaleCommand(Map map, double scale)
        {
            this.map = map;
            this.scale = scale;
        }

        public override void Execute()
        {
            oldScale = map.SymbolScale;
            map.SymbolScale = scale;
        }

        public override void Undo()
        {
            map.SymbolScale = oldScale;
        }
    }
}
