using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class SetSymbolTextCommand : Command
    {
        private SymbolInstance instance;
        private string text;
        private string oldText;

        public SetSymbolTextCommand(SymbolInstance instance, string text)
        {
            this.instance = instance;
            this.text = text;
        }

        public override void Execute()
        {
            oldText = instance.Text;
            instance.Text = text;
        }

        public override void Undo()
        {
            instance.Text = oldText;
        }
    }
}
