/*
 * Two option values: null checks and array bounds checks.
 */
namespace Unity.IL2CPP.CompilerServices
{
	public enum Option
	{
		NullChecks = 1,
		ArrayBoundsChecks = 2,
	}
}
