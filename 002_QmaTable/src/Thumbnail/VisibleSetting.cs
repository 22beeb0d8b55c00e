/*
 * Three visibility modes; Basic is value zero and the default.
 */
namespace Thumbnail
{
    public enum VisibleSetting
    {
        Basic,
        Reward,
        List
    }
}
