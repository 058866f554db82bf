/*
 * Supplies the RRAS detector's management UI, which is a rule scope editor with no condition
 * editors, and holds the environment flag that VPNDetector sets in UseLocation and reads for
 * availability.
 */
using Obvilin.ProviderInterface;
using System.Threading;
using Obvilin.RRASDetector.Provider;

namespace MSVPNDetector
{
    //UI interface
    public class RRASDetectorUI : IDetectorUIInterface<RRASDetectorRule, RRASDetectorObservation>
    {
        RuleScopeEditor _rse;

        public IRuleScopeEditingUserControl<RRASDetectorRule> GetRuleScopeEditor()
        {
            // Builds the editor on the first call only; later calls return that same instance.
            LazyInitializer.EnsureInitialized(ref _rse);
            return _rse;
        }

        public bool ShouldProvideStandardConditionEditorForObservationField(string storeName)
        {
            // no standard condition editors are provided for any observation field
            return false;
        }

        public IConditionEditing<RRASDetectorObservation>[] GetConditionEditors()
        {
            return null;
        }
    }

    internal class DetectorEnvironment
    {
        public bool CanRunInEnvironment = true;
    }
}
