/*
 * Fingerprint-based arguments for generating an inspection characteristic: its class, a
 * key-characteristic flag, an optional split into child characteristics, and requirement text with
 * a flag that enables it.
 */
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface IGenerateInspectionCharacteristicCmdArgs : IFingerprintBasedArgs
    {
        #region Public Properties

        bool SplitIntoChildCharacteristics { get; set; }
        string InspectionClass { get; set; }
        bool IsKeyCharacteristic { get; set; }
        bool IsRequirementTextEnabled { get; set; }
        string RequirementText { get; set; }
        #endregion
    }
}
