/*
 * Declares EvmevoPlatform, ten platform names with default values 0 to 9.
 */
namespace evmevo {

	public enum EvmevoPlatform
	{
		OSX, Windows, Linux,
		Android,
		iOS, tvOS,
		UWP, XboxOne,
		PS4, PS5,
	}
}
