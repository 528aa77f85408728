/*
 * Decides at construction whether a user name and license pair is on a built-in fraud list, and
 * exposes the result through ValidLicense and AdditionalInfo. The constructor fills the list and
 * runs the check once, so the outcome is fixed from then on. A match marks the license invalid and
 * fills a warning message with the product name and website.
 */
using System.Collections.Generic;

namespace LorsaRix.Licensing
{
	class FraudLogic
	{
		/// <summary>
		/// When a match is found, [PRODUCTNAME] and [WEBSITE] are replaced by the constructor's
		/// productName and website.
		/// </summary>
		private const string CRACK_MESSAGE = "Software piracy is a crime. You are running a cracked version of [PRODUCTNAME]. Please purchase a full version at [WEBSITE]";

		#region "public properties"
		public bool ValidLicense
		{
			get { return _validLicense; }
		}

		public string AdditionalInfo
		{
			get { return _additionalInfo; }
		}
		#endregion

		#region "constructor, destructor"
		public FraudLogic(string productCode, string productName, string website, string userName, string license)
		{
			_productCode = productCode;
			_productName = productName;
			_website = website;
			_userName = userName;
			_license = license;

			LoadFraudList();
			CheckForFraud();
		}
		#endregion

		#region "private members"
		private readonly string _productCode = string.Empty;
		private readonly string _productName = string.Empty;
		private readonly string _website = string.Empty;
		private readonly string _userName = string.Empty;
		private readonly string _license = string.Empty;
		private string _additionalInfo = string.Empty;

		/// <summary>
		/// Starts valid; only a fraud-list match clears it.
		/// </summary>
		private bool _validLicense = true;

		// The fraud list
		private List<Entry> _fraudList = new List<Entry>();
		#endregion

		#region "private methods"
		/// <summary>
		/// Adds to fraud list
		/// </summary>
		private void LoadFraudList()
		{
			_fraudList = new List<Entry>();

			AddToFraudList("Alan Testperson", "CRYPT");
			AddToFraudList("Alan Testperson", "FTP");
			AddToFraudList("Alan Testperson", "WIZ");
			AddToFraudList("Alan Testperson", "ADIFF");

			AddToFraudList("Brian Example", "CRYPT");
			AddToFraudList("Carl Sample", "NUNIT");
			AddToFraudList("dana placeholder", "WIZ");
			AddToFraudList("dana placeholder", "LOG");
			AddToFraudList("Eric Fictional 100001", "MAIL");
			AddToFraudList("Frank Madeup 100002", "");
			AddToFraudList("Gary Invented", "MAIL");
			AddToFraudList("Henry Unreal 100003", "MAIL");
			AddToFraudList("Ivan Nobody", "");
			AddToFraudList("Jack Anonymous 200001", "MAIL");
			AddToFraudList("Kevin Nameless 200002", "");
			AddToFraudList("Laura Fakename 200003", "DEVICEUA");
		}

		private void AddToFraudList(string userName, string license)
		{
			_fraudList.Add(new Entry(userName, license));
		}

		/// <summary>
		/// Checks for fraud
		/// </summary>
		private void CheckForFraud()
		{
			// Both empty counts as valid with no message. An empty user name alone also cannot
			// match, since every listed name is non-empty.
			if (_userName.Length == 0 && _license.Length == 0)
			{
				_validLicense = true;
				_additionalInfo = string.Empty;
			}
			else
			{
				for (int i = 0; i < _fraudList.Count; i++)
				{
					// An entry matches when the user name starts with its name, so trailing text
					// such as a number still matches. The license or the product code must also
					// equal its tag, or its tag must be empty, which flags the name for every
					// product. The first matching entry wins.
					if ((_userName.StartsWith(_fraudList[i].UserName) && _license == _fraudList[i].License) || // UN & License match
						(_userName.StartsWith(_fraudList[i].UserName) && _productCode == _fraudList[i].License) || // UN & Product code match
						(_userName.StartsWith(_fraudList[i].UserName) && _fraudList[i].License.Length == 0)) // UN starts with match AND license is empty
					{
						_validLicense = false;
						_additionalInfo = CRACK_MESSAGE;

						_additionalInfo = _additionalInfo.Replace("[PRODUCTNAME]", _productName);
						_additionalInfo = _additionalInfo.Replace("[WEBSITE]", _website);
						break;
					}
				}
			}
		}
		#endregion
	}
}
