/*
 * Empty local subclass through which Constz reaches the inherited GetDllPath helper.
 */
namespace Plugin.PromptConverter
{
    class SharedFunction : IXTERIX.Common.SharedFunction
    {
    }
}
