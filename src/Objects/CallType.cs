/*
 * The three call directions; isAttendedTransferCall compares CallDirection's strings with these
 * names through ToString.
 */
namespace O365SyncService.Objects
{
    public enum CallType
    {
        Internal,
        Inbound,
        Outbound
    }
}
