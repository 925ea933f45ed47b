using System.Linq;

namespace Sumo.Engine
{
	/// <summary>
	/// LR_Success is 0; every other value is a distinct failure reason.
	/// </summary>
	internal enum LicenseResult
	{
		LR_Success, // Operation success.
		LR_Invalid_MIC, // An invalid MIC is used.
		LR_NotForThisComputer, // The HardLock Key is not bound for the specified products for this computer.
		LR_Expired,  // The application trying to use a term protection which has expired.
		LR_TooManyInstances, // Too many applications use this licensing method.
		LR_APIClosed, // Programming error (wrong licmgr usage).
		LR_Damaged, // HardLock Key is damaged.
		LR_NotForThisSoftware, // Wrong product.
		LR_HardLockComm, // HardLock communication error.
		LR_NoHardlock, // HardLock Key missing.
		LR_NetworkNoConnection, // Network problem.
		LR_NetworkDuplicate, // Duplicate network system ID.
		LR_NetworkFull, // Old licmgrService.
		LR_NetworkDamaged, // Network server is damaged.
		LR_NetworkTmpDown, // Network server is not responding.
		LR_DemoExpired,  // Demo license has expired.
		LR_HardLockWrongID, // Wrong HARDLOCKID for specified products.
		LR_RemoteSessionNotAuthorized, /* This is not a local session and the key is configured just to be accessible directly from the local machine. */
		LR_NetworkFullDTT, // All Productions in use by DTT (e.g. Start menu).
		LR_NetworkFullJSON // Not enough licences at server API (inculdig Network shortage etc.)
	}
}
