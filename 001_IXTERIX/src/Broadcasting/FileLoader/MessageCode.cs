/*
 * Message codes for the file loader, each request followed by its reply code.
 */
namespace IXTERIX.Broadcasting.FileLoader
{
	public enum MessageCode
	{
		Unknown = 0,

		FileRequest = 1,
		File = 2,

		PluginRequest = 3,

		Plugin = 4,

		ResouceDictionaryRequest = 5,
		ResouceDictionary = 6,
	}
}
