/*
 * Collects errors for one run. Each new error is taken from a growable pool of preallocated
 * CallemexError objects, then either recorded as a top-level item or appended to an existing
 * error's chain. Error joins the text of every item. Combine merges several collections into one
 * that shares their error objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utl
{
	/// <summary>
	/// CallemexError objects come from a pool that only grows. Items holds the top-level errors, and
	/// others hang off them through Next.
	/// </summary>
	public class CallemexErrors : IError, System.IDisposable
	{
		ErrorCache Cache;
		List<CallemexError> items;

		public IReadOnlyList<CallemexError> Items => items;

		public static CallemexErrors Combine(List<CallemexErrors> source)
		{
			CallemexErrors ret = new CallemexErrors();
			int cnt = 0;
			int csize = 0;
			foreach (CallemexErrors ids in source)
			{
				csize += ids.Cache.Size;
				cnt += ids.items.Count;
			}
			// Sized exactly to the used entries of all sources, so the first error added
			// afterwards makes Extend grow the pool.
			ret.Cache.Pool = new IError[csize];
			ret.items = new List<CallemexError>(cnt);
			foreach (CallemexErrors ids in source)
			{
				for (int iid = 0; iid < ids.Cache.Size; ++iid)
				{
					// Copies references, so the combined collection and its sources hold the same
					// error objects.
					ret.Cache.Pool[ret.Cache.Size++] = ids.Cache.Pool[iid];
				}
				foreach (CallemexError id in ids.items)
				{
					ret.items.Add(id);
				}
			}
			return ret;
		}

		public CallemexError Add(int code, params object[] args)
		{
			if (items == null)
				items = new List<CallemexError>();

			CallemexError err = PrepareError(code, args);

			items.Add(err);
			return err;
		}

		/// <summary>
		/// The new error is not added to Items; it is reached only through err's chain.
		/// </summary>
		public void AppendTo(CallemexError err, int code, params object[] args)
		{
			err.Append(PrepareError(code, args));
		}

		CallemexError PrepareError(int code, params object[] args)
		{
			// Extend makes sure a slot exists at index Size; incrementing Size claims it, and its
			// object is then filled in.
			ErrorCacheApi.Extend<CallemexError>(ref Cache);
			Cache.Size++;
			var err = (CallemexError)Cache.Pool[Cache.Size - 1];
			err.Code = code;
			err.MessageArgs = args;
			return err;
		}

		public string Error()
		{
			StringBuilder sb = SumoStringBuilderCache.Acquire(16);
			foreach (var err in items)
			{
				sb.AppendLine(err.Error());
			}

			return SumoStringBuilderCache.GetStringAndRelease(sb);
		}

		public void Dispose()
		{
			// Drops the pool and items; a later Add starts a fresh pool because Extend sees a null
			// Pool.
			Cache.Size = 0;
			Cache.Pool = null;
			items = null;
		}
	}
}
