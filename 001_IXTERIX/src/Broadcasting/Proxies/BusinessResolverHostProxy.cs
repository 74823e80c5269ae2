/*
 * Implements IBusinessResolverHost by forwarding ConvertVariablePrompt to a delegate supplied at
 * construction, and returns false when none was given.
 */
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting.Proxies
{
    using VariablePrompt = IXTERIX.Scripting.VariablePrompt;

    public class BusinessResolverHostProxy : IBusinessResolverHost
    {
        public delegate bool ConvertVariablePromptDelegate(VariablePrompt varp, params object[] args);

        private ConvertVariablePromptDelegate _funcConvertVariablePrompt;

        public BusinessResolverHostProxy(ConvertVariablePromptDelegate funcConvertVariablePrompt)
        {
            _funcConvertVariablePrompt = funcConvertVariablePrompt;
        }

        public bool ConvertVariablePrompt(VariablePrompt varp, params object[] args)
        {
            if (_funcConvertVariablePrompt != null)
            {
                // args is passed on as the existing array, not wrapped again, so the delegate sees
                // the caller's arguments unchanged.
                return _funcConvertVariablePrompt(varp, args);
            }
            else
            {
                return false;
            }
        }
    }
}
