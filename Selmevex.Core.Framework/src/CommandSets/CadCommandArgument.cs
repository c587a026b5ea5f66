using System;
using System.Collections.Generic;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Interfaces;
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Framework.CommandSets
{
    /// <summary>
    /// Marked as flags, but Remove is 0, so it cannot be tested with HasFlag; a value with the Add
    /// bit clear reads as Remove.
    /// </summary>
    [Flags]
    public enum EStickerType
    {
        Remove = 0,
        Add = 1
    }

    /// <summary> Enum for the execution mode of a command argument </summary>
    public enum EExecuteType
    {
        /// <summary>
        /// The numeric values are part of the contract; keep them fixed so stored values still map
        /// to the same mode.
        /// </summary>
        NoAction = 0,
        ApplyAction = 1,
        ClearAction = 2,
        InheritAction = 3
    }

    /// <summary>
    /// Interface for base cad command argument that allows command execution
    /// </summary>
    public interface ICadCommandArgs : ICommandArgs
    {
        #region Public Properties

        /// <summary> Gets the action information </summary>
        Utility.ActionInfo ActionInfo { get; }

        /// <summary> Gets the command type </summary>
        Utility.ECadCommandType CadCommandType { get; }

        /// <summary>
        /// Each command can be in one of several modes.
        /// ApplyAction - the arguments for this command will be executed the next time the recipe
        /// is refreshed. NoAction - the arguments for this command will be ignored during recipe execution.
        /// ClearAction - the arguments for this command (commandname and entity ids) are used to determine
        /// what changes we need to undo to back to the state that existed previous to the application of
        /// this command.
        /// </summary>
        EExecuteType ExecuteMode { get; set; }
        #endregion

        #region Public Methods

        /// <summary> Method to prepare the cad command argument for a query </summary>
        /// <param name="product"></param>
        /// <param name="resultSet"></param>
        /// <param name="targetedEntities"></param>
        /// <param name="setupArgsAction"></param>
        /// <param name="createCommandFunc"></param>
        void PrepareForQuery(ICadProduct product, ICadEntity[] resultSet,
                             out IEnumerable<ICadEntity> targetedEntities, out Action<ICommandArgs, ICadEntity> setupArgsAction,
                             out Func<ICadCommand> createCommandFunc);
        #endregion
    }

    /// <summary> Interface for cad command arguments that carry a fingerprint </summary>
    public interface IFingerprintBasedArgs : ICadCommandArgs, IFingerprintable
    {
        /// <summary> Gets or sets the fingerprint </summary>
        ICoreFingerprint Fingerprint { get; set; }

        /// <summary> Method to change the entity ids of the argument to match its fingerprint </summary>
        /// <param name="cadProduct"></param>
        void FixFingerprintEntityIds(ICadProduct cadProduct);

        /// <summary> Method to add a fingerprint based on information already present in the argument </summary>
        /// <param name="cadProduct"></param>
        void AddMissingFingerprintInformation(ICadProduct cadProduct);
    }
}
