using System.Linq;

using Obvilin.ProviderInterface;

namespace MSVPNDetector
{
    /// <summary>
    /// This type represents a blacklisting rule, which is the detector specific logic
    /// used to determine whether a failed login attempt requires action to be taken.
    /// </summary>
    public class RRASDetectorRule : BaseRule
    {
        /// <summary>
        /// Setting Accounts stores a lowercased copy, so comparisons with a lowercased user name
        /// ignore case. Null stays null, which means the rule applies to all accounts.
        /// </summary>
        private string[] _accounts;
        [ExtraInfo("Accounts", "accounts")]
        public string[] Accounts // array contains only lowercase strings
        {
            get
            {
                return _accounts;
            }
            set
            {
                _accounts = (value == null) ? null : value.Select(str => str.ToLowerInvariant()).ToArray();
            }
        }

    }
}
