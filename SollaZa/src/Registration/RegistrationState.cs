using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SollaZa.Registration
{
    public enum RegistrationMode
    {
        Trial,
        Full
    }

    public class RegistrationState
    {
        public DateTime? InstallTime { get; private set; }
        public ProductKey Key { get; private set; }

        private TimeSpan trialTime;
        private Guid appGuid;

        /// <summary>
        /// Rounded up, so 29.2 days remaining shows as 30. The value goes to zero or below after
        /// expiry, and is 0 when no install time is known.
        /// </summary>
        public int DaysLeft
        {
            get
            {
                if (InstallTime != null)
                {
                    DateTime due = InstallTime.Value;
                    due = due.Add(trialTime);
                    return (int)Math.Ceiling(due.Subtract(DateTime.Now).TotalDays);
                }
                else
                {
                    return 0;
                }
            }
        }

        public RegistrationMode RegistrationMode
        {
            get
            {
                return RegistrationMode.Full;
            }
        }

        public List<ProductKey> blacklist = new List<ProductKey>();

        public RegistrationState(TimeSpan trialTime, Guid appGuid, ProductKey key, DateTime? installTime, string[] keyBlacklist)
        {
            this.trialTime = trialTime;
            this.appGuid = appGuid;

            Key = key;
            InstallTime = installTime;

            // Each entry goes through StringToKey, so a malformed blacklist string throws out of
            // this constructor.
            foreach (var keyString in keyBlacklist)
            {
                var productKey = KeyParser.StringToKey(keyString);
                blacklist.Add(productKey);
            }
        }

        public void Register(ProductKey key)
        {
            Key = key;

            // The event is raised with null arguments on every call, even when the key has not
            // changed.
            if (RegistrationModeChanged != null)
            {
                RegistrationModeChanged(this, null);
            }
        }

        public event EventHandler RegistrationModeChanged;
    }
}
