// Stand-in for the maker's presentation library: what a command does with a trigger.
namespace Solribex.Presentation.View;

public enum SynchronizationBehavior
{
    /// <summary>A trigger that arrives while a run is in progress is dropped.</summary>
    Ignore,

    /// <summary>As <see cref="Ignore"/>: a trigger during a run is dropped.</summary>
    Discard,

    /// <summary>Triggers during a run are queued and run one after another.</summary>
    QueueEnqueue,

    /// <summary>Each run is posted to the synchronization context current when the command was built.</summary>
    Post,
}
