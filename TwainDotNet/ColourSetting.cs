/*
 * Three colour modes with implicit values 0, 1 and 2, in order.
 */
namespace TwainDotNet
{
    public enum ColourSetting
    {
        BlackAndWhite,
        GreyScale,
        Colour
    }
}
