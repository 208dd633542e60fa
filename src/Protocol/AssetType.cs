/*
 * The kinds of asset an AssetMessage describes in its Type.
 */
namespace CALLANIX.Common
{
    public enum AssetType
    {
        ETF,
        CONVERTER,
        CONTAINER,
        PIPELINE,
        TRANSPORT
    }
}
