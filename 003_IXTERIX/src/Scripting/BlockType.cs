/*
 * Kinds of scripting units, stored in a byte: Block or Sentence.
 */
namespace IXTERIX.Scripting
{
	public enum BlockType : byte
	{
		Block = 0,
		Sentence = 1,
	}
}
