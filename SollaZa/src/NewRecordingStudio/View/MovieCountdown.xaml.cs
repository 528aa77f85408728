using System;
using System.Windows.Threading;

namespace SollaZa.NewRecordingStudio.View;

/// <summary>
/// Counts whole seconds down to zero, showing the seconds left, and raises Complete at zero.
/// </summary>
public partial class MovieCountdown
{
	DispatcherTimer timer;
	int secondsLeft;

	public event EventHandler Complete;

	public MovieCountdown()
	{
		InitializeComponent();
		timer = new DispatcherTimer();
		timer.Interval = TimeSpan.FromSeconds(1);
		timer.Tick += Timer_Tick;
	}

	public void Start(int seconds)
	{
		secondsLeft = seconds;
		secondsText.Text = secondsLeft.ToString();
		timer.Start();
	}

	void Timer_Tick(object sender, EventArgs e)
	{
		secondsLeft -= 1;
		secondsText.Text = secondsLeft.ToString();
		if (secondsLeft <= 0)
		{
			timer.Stop();
			Complete?.Invoke(this, EventArgs.Empty);
		}
	}
}
