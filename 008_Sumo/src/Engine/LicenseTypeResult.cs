/*
 * Four license kinds; Close is 0, so it is the default value.
 */
namespace Sumo.Engine
{
	internal enum LicenseTypeResult
	{
		Close,
		Demo,
		Full,
		Viewer
	};
}
