namespace SollaZa.NewRecordingStudio.View;

public partial class PostRecordingScreen
{
	public PostRecordingScreen()
	{
		// The screen's layout comes from its XAML alone.
		InitializeComponent();
	}
}
