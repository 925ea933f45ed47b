/*
 * Five value kinds, then NumOfTypes (5, their count) and Unknown (6).
 */
namespace Sumo.Engine
{
	internal enum CType_e
	{
		REAL,
		INT,
		BOOL,
		STRING,
		REALARRAY,
		NumOfTypes,
		Unknown
	};
}
