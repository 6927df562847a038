namespace Dorvara.Utilities.Database
{
	internal class MultipleRowsException : PersistenceException
	{
		public MultipleRowsException(string message)
			: base(message)
		{
		}
	}
}
