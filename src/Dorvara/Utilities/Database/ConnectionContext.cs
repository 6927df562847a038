using System.Data;
using System.Data.SqlClient;

namespace Dorvara.Utilities.Database
{
	/// <summary>
	/// The connection the persistence calls run on. It starts no transaction, so commands autocommit.
	/// </summary>
	internal sealed class ConnectionContext
	{
		private readonly SqlConnection connection;

		public ConnectionContext(SqlConnection connection)
		{
			this.connection = connection;
		}

		/// <summary>
		/// Opens the connection on first use.
		/// </summary>
		public SqlConnection GetConnection()
		{
			if (connection.State != ConnectionState.Open)
				connection.Open();
			return connection;
		}

		public SqlTransaction GetTransaction()
		{
			return null;
		}
	}
}
