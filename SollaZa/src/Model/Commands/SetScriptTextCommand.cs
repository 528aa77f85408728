using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class SetScriptTextCommand : Command
    {
        private Map map;
        private string oldText;

        public SetScriptTextCommand(Map map, string newText)
        {
            this.map = map;
            NewText = newText;
        }

        public string NewText { get; private set; }

        public override void Execute()
        {
            oldText = map.Script;
            map.Script = NewText;
        }

        public override void Undo()
        {
            map.Script = oldText;
        }
    }
}
