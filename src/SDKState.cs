/*
 * Declares SDKState with three values: Disabled 0, Paused 1, Active 2.
 */
namespace evmevo {
	public enum SDKState
	{
		Disabled, Paused, Active
	}
}
