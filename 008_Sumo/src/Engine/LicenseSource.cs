/*
 * License origins; LS_None is 0, so it is the default value.
 */
namespace Sumo.Engine
{
	internal enum LicenseSource
	{
		LS_None,
		LS_SoftLock,
		LS_HardLock,
		LS_Network,
		LS_HardLockUpdate
	}
}
