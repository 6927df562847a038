namespace Dorvara.Utilities.Database
{
	internal class RecordNotFoundException : PersistenceException
	{
		public RecordNotFoundException(int id)
			: base("Record not found: " + id)
		{
		}
	}
}
