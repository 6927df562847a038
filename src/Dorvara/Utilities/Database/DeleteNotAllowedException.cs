namespace Dorvara.Utilities.Database
{
	internal class DeleteNotAllowedException : PersistenceException
	{
		public DeleteNotAllowedException(string message)
			: base(message)
		{
		}
	}
}
