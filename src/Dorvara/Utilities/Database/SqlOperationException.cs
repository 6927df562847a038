namespace Dorvara.Utilities.Database
{
	internal class SqlOperationException : PersistenceException
	{
		public SqlOperationException()
			: base(null)
		{
		}

		public SqlOperationException(string message)
			: base(message)
		{
		}
	}
}
