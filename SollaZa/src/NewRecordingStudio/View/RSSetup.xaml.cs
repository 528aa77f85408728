/*
 * Code-behind for a XAML view whose constructor just loads its markup, adding no logic.
 */
namespace  SollaZa.NewRecordingStudio.View;

public partial class RSSetup
{
	public RSSetup()
	{
		InitializeComponent();
	}
}
