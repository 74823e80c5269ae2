/*
 * Gives this namespace its own Constz, inheriting the shared constants unchanged.
 */
namespace Plugin.PromptSelector
{
    class Constz : IXTERIX.Common.Constz
    {
    }
}
