// Stand-in for the host program's interface assembly Obvilin.ProviderInterface, which no registry
// serves. It holds only what the detector plug-in uses, so that the plug-in builds and a host can
// load it; the real host program is not rebuilt here.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Controls;

namespace Obvilin.ProviderInterface
{
    /// <summary>
    /// Marks a class as a detector the host can load.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DetectorAttribute : Attribute
    {
        public DetectorAttribute(int version)
        {
            Version = version;
        }

        public int Version { get; private set; }
    }

    /// <summary>
    /// Marks a rule property the host stores and shows beside the standard rule fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExtraInfoAttribute : Attribute
    {
        public ExtraInfoAttribute(string displayName, string storeName)
        {
            DisplayName = displayName;
            StoreName = storeName;
        }

        public string DisplayName { get; private set; }
        public string StoreName { get; private set; }
    }

    public class BaseRule
    {
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
        public TimeSpan TriggerWindow { get; set; }
        public int OccurrencesCount { get; set; }
        public TimeSpan LockoutDuration { get; set; }
        public int Priority { get; set; }
    }

    [Serializable]
    public class BaseObservation
    {
        public string User { get; set; }
        public string IP { get; set; }
        public DateTime UTCTimestamp { get; set; }
        public bool Success { get; set; }

        /// <summary>
        /// The address that IP holds.
        /// </summary>
        public IPAddress IPAddress
        {
            get { return IPAddress.Parse(IP); }
        }
    }

    public class DiagnosticMessage
    {
    }

    public class ProviderAvailabilityResult
    {
        public static readonly ProviderAvailabilityResult IsAvailable = new ProviderAvailabilityResult { Available = true };

        public static ProviderAvailabilityResult IsUnavailableBecause(string reason, DiagnosticMessage[] messages)
        {
            return new ProviderAvailabilityResult { Available = false, Reason = reason };
        }

        public bool Available { get; private set; }
        public string Reason { get; private set; }
    }

    public interface IDetectorObservationListener<TObservation> where TObservation : BaseObservation
    {
        CancellationToken CancellationToken { get; }
        void RecordObservation(TObservation observation);
    }

    public interface IDetector<TRule, TObservation> where TRule : BaseRule where TObservation : BaseObservation
    {
        IDetectorUIInterface<TRule, TObservation> ManagementUI { get; }
        string FriendlyDetectorName { get; }
        string DetectorType { get; }
        string UsageWarning { get; }
        ProviderAvailabilityResult CanRunInEnvironment { get; }
        TRule[] GetDefaultRules();
        void StartObserver(IDetectorObservationListener<TObservation> observationListener);
        void UseLocation(string pathToDetectorFolder);
        string FormatCompositeAccountName(TObservation observation);
        KeyValuePair<string, string>[] FormatObservationInfo(TObservation observation);
        KeyValuePair<string, string>[] FormatRuleInfo(TRule rule);
        string GetAccessReportFormattedExtra(TObservation observation);
        bool IsIgnorableDuplicate(TObservation earlierObservation, TObservation laterObservation);
        bool IsIgnorableOtherReason(TObservation observation);
        bool RuleMatchesObservation(TRule rule, TObservation observation);
        string UserOrOtherOriginDescription(TObservation observation);
    }

    public interface IDetectorUIInterface<TRule, TObservation> where TRule : BaseRule where TObservation : BaseObservation
    {
        IRuleScopeEditingUserControl<TRule> GetRuleScopeEditor();
        bool ShouldProvideStandardConditionEditorForObservationField(string storeName);
        IConditionEditing<TObservation>[] GetConditionEditors();
    }

    public interface IRuleScopeEditingUserControl<TRule> where TRule : BaseRule
    {
        void ValidateRuleScope(RuleScopeEditingValidationErrorReporter reporter);
        void UpdateUIForRule(TRule rule);
        void SaveChangesToRule(TRule rule);
        void ReadOnlyStateChanged(bool isReadOnly);
        void RegisterTriggerValidationAction(Action useToTriggerValidation);
        UserControl Control { get; }
    }

    public class RuleScopeEditingValidationErrorReporter
    {
    }

    public interface IConditionEditing<TObservation> where TObservation : BaseObservation
    {
    }
}
