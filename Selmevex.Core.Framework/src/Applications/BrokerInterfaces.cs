using System;
using System.Collections;

namespace Selmevex.Core.Framework.Applications
{
    /// <summary>
    /// Kinds of change notice the broker passes between modules.
    /// </summary>
    public enum BrokeredEventType
    {
        AnimationSequenceRemoved,
        AnimationFrameRemoved,
        ScriptExecuted,
        QueryWithActionsWasRemoved,
        CadDocumentReplaced,
        CadDocumentCleared,
        OccurrencedRemovedFromCadDocument,
        DocumentAdded,
        DocumentRemoved,
        RecipeActionAdded,
        UserAuthoredViewAdded,
        UserAuthoredViewUpdated,
        UserAuthoredViewRemoved,
        UserAuthoredViewReordered,
        QueriesUpdated,
        FileAdded,
        FileRemoved,
        AttributeAdded,
        AttributeRemoved,
        NewDocument,
        ModelLoad,
        ProjectLoad,
        QueriesChanged,
        Undo,
        Redo,
        /// <summary>
        /// The kinds of action of the selected query changed; the data is the command types.
        /// </summary>
        ActiveQueryActionTypeChanged,
        QueryChanged,
        /// <summary>
        /// The recipe was changed and its result given to the document without a regeneration.
        /// </summary>
        WorkInProgressOccurred,
        ProjectOpened,
        ApplyCompleted,
        /// <summary>
        /// The recipe was changed and the changes given to the document; the data is the command
        /// types changed.
        /// </summary>
        PostChanges
    }

    /// <summary>
    /// Passes events from one module on to the others by raising BrokeredEvent.
    /// </summary>
    public interface IEventBroker
    {
        /// <summary>
        /// Subscribers receive every brokered event and tell them apart by event type.
        /// </summary>
        event EventHandler<BrokeredEventArgs> BrokeredEvent;

        /// <summary>
        /// receive event from other module. post back by raising BrokeredEvent event
        /// </summary>
        void ReceiveEvent(BrokeredEventType eventType, IEnumerable data);

        /// <summary>
        /// Releases brokered notifications that the broker is holding.
        /// </summary>
        void ReleaseBrokeredNotifications();
    }

}
