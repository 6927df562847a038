namespace Dorvara.Utilities.Database
{
	internal class InsufficientAccessException : PersistenceException
	{
		public InsufficientAccessException(string message)
			: base(message)
		{
		}
	}
}
