using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class SetSlideBackgroundCommand : Command
    {
        private Map map;
        private MapBackdrop backdrop;
        private MapBackdrop oldBackdrop;

        public SetSlideBackgroundCommand(Map map, MapBackdrop backdrop)
        {
            this.map = map;
            this.backdrop = backdrop;
        }

        public override void Execute()
        {
            oldBackdrop = map.MapBackdrop;
            map.MapBackdrop = backdrop;
        }

        public override void Undo()
        {
            map.MapBackdrop = oldBackdrop;
        }
    }
}
