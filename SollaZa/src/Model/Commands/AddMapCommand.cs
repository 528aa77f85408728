using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class AddMapCommand : Command
    {
        private Project project;
        private Map map;
        private int index;

        public AddMapCommand(Project project, Map map, int index)
        {
            this.project = project;
            this.map = map;
            this.index = index;
        }

        public override void Execute()
        {
            project.Maps.Insert(index, map);
        }

        public override void Undo()
        {
            project.Maps.Remove(map);
        }
    }
}
