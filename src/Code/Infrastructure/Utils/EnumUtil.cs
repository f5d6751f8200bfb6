/*
 * Returns every value declared by enum type T, typed as T.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Code.Infrastructure.Utils
{
	public static class EnumUtil
	{
		public static IEnumerable<T> GetValues<T>() => Enum.GetValues(typeof(T)).Cast<T>();
	}
}
