/*
 * Event delegate carrying LanguageQueryEventArgs, used by the LanguageSetBeforePlay events.
 */
using IXTERIX.Scripting;

namespace IXTERIX.Broadcasting
{
	public delegate void LanguageQueryEventHandler(object sender, LanguageQueryEventArgs e);
}
