namespace SollaZa.Updating
{
	/// <summary>
	/// Waiting is the initial state until the single check finishes.
	/// </summary>
	public enum UpdateResultType
	{
		Waiting,
		UpdateAvailable,
		UpdateNotFound,
		ConnectionError
	}
}
