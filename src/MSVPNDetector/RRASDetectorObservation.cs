using System;
namespace MSVPNDetector
{
    /// <summary>
    /// This class represents an observation from the detector combined with
    /// parsed or supporting metadata used when processing and displaying the observation.
    /// </summary>
    [Serializable]
    public class RRASDetectorObservation : Obvilin.ProviderInterface.BaseObservation
    {
    }
}
