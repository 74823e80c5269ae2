/*
 * Prompt kinds, stored in a byte: Empty, Normal or Control.
 */
namespace IXTERIX.Scripting
{
	public enum PromptType : byte
	{
		Empty = 0,
		Normal = 1,
		Control = 2,
	}
}
