/*
 * Lists the states a Sellario task can take; Undefined comes first, so it is the default value.
 */
namespace Elnerex.Wildcat.RestClient.Sellario
{
    public enum TaskState
    {
        Undefined,
        Proposed,
        Active,
        Snoozing,
        Finished,
        Closed,
        Archived,
        Deleted,
        Future
    }
}
