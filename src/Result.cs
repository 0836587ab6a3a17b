/*
 * Pairs a value with an Error; callers test error before using obj.
 */
namespace MelroLor
{
    public class Result<T>
	{
		public T obj;
		public Error error;
		public Result(T t, Error err)
		{
			this.obj = t;
			this.error = err;
		}

	}

}
