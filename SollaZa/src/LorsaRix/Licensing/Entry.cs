/*
 * Holds one fraud-list pair: a user-name prefix and a license tag that FraudLogic compares with
 * the caller's license and product code.
 */
namespace LorsaRix.Licensing
{
	internal class Entry
	{
		public string UserName
		{
			get { return _userName; }
			set { _userName = value; }
		}

		public string License
		{
			get { return _license; }
			set { _license = value; }
		}

		private string _userName = string.Empty;
		private string _license = string.Empty;

		public Entry(string userName, string license)
		{
			_userName = userName;
			_license = license;
		}
	}
}
