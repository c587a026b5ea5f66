/*
 * Arguments for an animation action that hold one animation sequence. The interface declares its
 * own fingerprint repair methods, matching those of IFingerprintBasedArgs, without deriving from
 * that interface.
 */
using System;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Math = Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.CommandSets
{
    public interface IAnimationCmdArgs : ICadCommandArgs
    {
        #region Public Properties

        /// <summary> Gets or Sets Animation Sequence</summary>
        IAnimationSequence Sequence { get; set; }

        /// <summary>
        /// Read-only through this interface.
        /// </summary>
        DynamicAttributeId LegacyWorkInstructionTableId { get; }
        #endregion

        void FixFingerprintEntityIds(ICadProduct product);
        void AddMissingFingerprintInformation(ICadProduct product);
    }
}
