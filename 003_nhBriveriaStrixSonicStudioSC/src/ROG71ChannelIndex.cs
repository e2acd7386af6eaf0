/*
 * Six indexes, numbered 0 (Index_Master) to 5 (Index_Rear).
 */
namespace UISonicStudioSC
{
    public enum ROG71ChannelIndex
    {
        Index_Master,
        Index_Front,
        Index_Center,
        Index_Subwoofer,
        Index_Side,
        Index_Rear
    }
}
