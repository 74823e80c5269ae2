/*
 * Exposes the shared helper functions under this plugin's namespace.
 */
namespace Plugin.PlaySource.Buttons
{
    class SharedFunction : IXTERIX.Common.SharedFunction
    {
    }
}
