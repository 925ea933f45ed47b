/*
 * Model initialization results: OK is 0, the five failure codes are 1 to 5.
 */
namespace Sumo.Engine
{
	internal enum InitModelReturnVal
	{
		OK,
		MODELLOADFAILED,
		VARIABLEFAILURE,
		MODELNOTFOUND,
		MODELTOOBIG,
		MODELCORRUPT
	}
}
