// Stand-in for LorsaRix_Common_WPF.GuiException (the maker's shared WPF library): holds the program
// name the program sets at start-up.
namespace LorsaRix_Common_WPF
{
    public static class GuiException
    {
        public static string ProgramName { get; set; }
    }
}
