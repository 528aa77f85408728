using System;
using SollaZa.Model.Document;

namespace SollaZa
{
    /// <summary>
    /// Carries the project being replaced and the one that replaces it.
    /// </summary>
    public class ProjectChangeEventArgs : EventArgs
    {
        public Project OldProject { get; private set; }
        public Project NewProject { get; private set; }

        public ProjectChangeEventArgs(Project oldProject, Project newProject)
        {
            OldProject = oldProject;
            NewProject = newProject;
        }
    }
}
