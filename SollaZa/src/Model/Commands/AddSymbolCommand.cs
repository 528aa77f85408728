using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class AddSymbolCommand : Command
    {
        private Map map;
        private SymbolInstance instance;

        public AddSymbolCommand(Map map, SymbolInstance instance)
        {
            this.map = map;
            this.instance = instance;
        }

        public override void Execute()
        {
            map.SymbolInstances.Add(instance);
        }

        public override void Undo()
        {
            map.SymbolInstances.Remove(instance);
        }
    }
}
