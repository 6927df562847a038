namespace Dorvara.Utilities
{
	internal static class ArrayUtil
	{
		/// <summary>
		/// True when the array is not null and holds at least one item.
		/// </summary>
		public static bool HasItems<T>(T[] array)
		{
			return array != null && array.Length > 0;
		}
	}
}
