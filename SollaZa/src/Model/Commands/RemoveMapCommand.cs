using SollaZa.Model.Document;

namespace SollaZa.Model.Commands
{
    public class RemoveMapCommand : Command
    {
        private Project project;
        private Map map;
        private int index;

        public RemoveMapCommand(Project project, Map map)
        {
            this.project = project;
            this.map = map;
        }

        public override void Execute()
        {
            index = project.Maps.IndexOf(map);
            project.Maps.RemoveAt(index);
        }

        public override void Undo()
        {
            project.Maps.Insert(index, map);
        }
    }
}
