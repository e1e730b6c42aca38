/*
 * Lists three multiplayer processing outcomes, with Discarded as the zero default.
 */
namespace SuperAsqr
{
    public enum MultiPlayerProcessState
    {
        Discarded,
        Processed,
        NotProcessed
    }
}
