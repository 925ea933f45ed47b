/*
 * Manages a pool of preallocated error objects that grows in steps of PoolIncrement. NewCache
 * fills a fresh pool with new instances. Extend makes sure the slot at index Size exists before a
 * caller claims it.
 */
namespace Utl
{
	public static class ErrorCacheApi
	{
		public const int PoolIncrement = 16;

		public static ErrorCache NewCache<TErr>() where TErr : IError, new()
		{
			var ids = new ErrorCache();
			ids.Pool = new IError[PoolIncrement];
			for (int iid = 0; iid < PoolIncrement; ++iid)
			{
				ids.Pool[iid] = new TErr();
			}
			ids.Size = 0;
			return ids;
		}

		public static void Extend<TErr>(ref ErrorCache errors) where TErr : IError, new()
		{
			if (errors.Pool == null)
				errors = NewCache<TErr>();

			// Grows only when full; e.g. Size 16 with Length 16 gives 32 slots, with 0..15 kept
			// and 16..31 new.
			if (errors.Size == errors.Pool.Length)
			{
				IError[] oldpool = errors.Pool;
				errors.Pool = new IError[oldpool.Length + PoolIncrement];
				for (int iid = 0; iid < errors.Pool.Length; ++iid)
				{
					errors.Pool[iid] = iid < oldpool.Length ? oldpool[iid] : new TErr();
				}
			}
		}
	}
}
