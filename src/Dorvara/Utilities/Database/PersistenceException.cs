using System;

namespace Dorvara.Utilities.Database
{
	internal class PersistenceException : ApplicationException
	{
		public PersistenceException(string message)
			: base(message)
		{
		}
	}
}
