/*
 * Two environment values; an unset field defaults to Sandbox, which is value zero.
 */
namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production
    }
}
