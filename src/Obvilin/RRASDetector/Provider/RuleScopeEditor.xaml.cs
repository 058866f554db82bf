using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using MSVPNDetector;

using Obvilin.ProviderInterface;

namespace Obvilin.RRASDetector.Provider
{
    /// <summary>
    /// The RRAS detector's per-rule UI for enabling and configuring
    /// its per-rule scope.
    /// </summary>
    public partial class RuleScopeEditor : UserControl, IRuleScopeEditingUserControl<RRASDetectorRule>
    {
        #region Init

        public RuleScopeEditor() {
            InitializeComponent();
        }

        #endregion Init
        #region IRuleScopeEditingUserControl<RRASDetectorRule> members

        public bool EditingEnabled
        {
            get { return (bool)GetValue(EditingEnabledProperty); }
            set { SetValue(EditingEnabledProperty, value); }
        }

        public static readonly DependencyProperty EditingEnabledProperty =
            DependencyProperty.Register("EditingEnabled", typeof(bool), typeof(RuleScopeEditor), new PropertyMetadata(false));

        public void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter)
        {
        }

        /// <summary>
        /// Shows the rule's accounts joined by commas, without spaces, so SaveChangesToRule can
        /// split them back on commas. A missing rule or null list shows an empty box.
        /// </summary>
        public void UpdateUIForRule(RRASDetectorRule rule)
        {
            if (rule == null) { // Handle 'no currently selected rule'
                this.txtBoxAccounts.Text = "";
            }
            else {
                this.txtBoxAccounts.Text = (rule.Accounts == null) ? "" : String.Join(",", rule.Accounts);
            }
        }

        /// <summary>
        /// Entries are trimmed, then blank ones dropped, then duplicates removed ignoring case, so
        /// "bob, Bob" stores one account. An empty or all-blank box stores null, which means all
        /// accounts.
        /// </summary>
        public void SaveChangesToRule(RRASDetectorRule rule)
        {
            string[] accountsSplit = this.txtBoxAccounts.Text.Split(',')
                                                             .Select(s => s.Trim())
                                                             .Where(str => !String.IsNullOrWhiteSpace(str))
                                                             .Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

            rule.Accounts = accountsSplit.Any() ? accountsSplit : null;
        }

        /// <summary>
        /// EditingEnabled is bound to the text box's IsEnabled, so a read-only state disables
        /// input.
        /// </summary>
        public void ReadOnlyStateChanged(bool isReadOnly)
        {
            this.EditingEnabled = !isReadOnly; 
        }

        // This editor has no explicit validation, so the trigger action is not used
        public void RegisterTriggerValidationAction(Action useToTriggerValidation) {}

        #endregion IRuleScopeEditingUserControl<RRASDetectorRule> members

        #region Control

        public UserControl Control { get { return this; } }

        #endregion Control
    }
}
