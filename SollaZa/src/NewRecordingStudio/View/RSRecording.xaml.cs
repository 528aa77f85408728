/*
 * Code-behind for a XAML view; its constructor only builds the markup-defined component tree.
 */
namespace SollaZa.NewRecordingStudio.View;

public partial class RSRecording
{
	public RSRecording()
	{
		InitializeComponent();
	}
}
