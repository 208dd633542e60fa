/*
 * What an asset log entry records, held in AssetLogMessage.Type.
 */
namespace CALLANIX.Common
{
    public enum AssetActionType
    {
        LEASE,
        USE,
        UNLEASE,
        CONVERSION_FINISHED
    }
}
