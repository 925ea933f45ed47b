namespace Utl
{
    public static class ErrorCacheApi
    {
        /// <summary>
        /// Defines the number of elements the pool grows by.
        /// </summary>
        public const int PoolIncrement = 16;

        /// <summary>
        /// Creates a new <see cref="ErrorCache"/> with a pool of pre-allocated error instances
        /// and zero size.
        /// </summary>
        public static ErrorCache NewCache<TErr>()
            where TErr : IError, new()
        {
            var items = default(ErrorCache);
            // Instances are created up front, so PrepareError only fills in fields.
            items.Pool = new IError[PoolIncrement];

            for (int i = 0; i < PoolIncrement; ++i)
            {
                items.Pool[i] = new TErr();
            }

            items.Size = 0;

            return items;
        }

        /// <summary>
        /// Extends the capacity of the <see cref="ErrorCache"/> structure by the defined size
        /// in order to avoid frequent extensions.
        /// </summary>
        public static void Extend<TErr>(ref ErrorCache errors)
            where TErr : IError, new()
        {
            if (errors.Pool == null)
            {
                errors = NewCache<TErr>();
            }

            // The pool grows by PoolIncrement only when full: 16, 32, 48. Existing references keep
            // their index, so errors already handed out stay valid; new slots get fresh instances.
            if (errors.Size == errors.Pool.Length)
            {
                var arr = errors.Pool;
                errors.Pool = new IError[arr.Length + PoolIncrement];

                for (int i = 0; i < errors.Pool.Length; ++i)
                {
                    errors.Pool[i] = i < arr.Length ? arr[i] : new TErr();
                }
            }
        }
    }
}
