namespace SollaZa.NewRecordingStudio.View;

public partial class RSWindow
{
	public RSWindow()
	{
		// The window's layout comes from its XAML alone.
		InitializeComponent();
	}
}
