// Stand-in for System.Data.OleDb, whose Mono implementation throws NotImplementedException.
// A Jet connection (Provider=Microsoft.Jet.OLEDB.4.0) opens the SQLite database file that its
// Data Source names, through Mono.Data.Sqlite. Other providers (SQLOLEDB) are not available. With
// Extended Properties 'text' the Data Source is a folder whose fixed-width text files are tables (JetText.cs).
// Only the members that the project calls are here.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : DbConnection
	{
		private string mConnectionString = "";
		private SqliteConnection mSqlite;

		static OleDbConnection()
		{
			JetFunctions.Register();
		}

		public OleDbConnection()
		{
		}

		public OleDbConnection(string connectionString)
		{
			mConnectionString = connectionString;
		}

		public override string ConnectionString
		{
			get { return mConnectionString; }
			set { mConnectionString = value; }
		}

		public override string Database { get { return ""; } }

		public override string DataSource { get { return Setting("Data Source"); } }

		public string Provider { get { return Setting("Provider"); } }

		/// <summary>True for Jet's text driver: the tables are the text files of a folder.</summary>
		internal bool IsText { get { return Setting("Extended Properties").StartsWith("text", StringComparison.OrdinalIgnoreCase); } }

		public override string ServerVersion { get { return mSqlite == null ? "" : mSqlite.ServerVersion; } }

		public override ConnectionState State { get { return mSqlite == null ? ConnectionState.Closed : mSqlite.State; } }

		internal SqliteConnection Sqlite
		{
			get
			{
				if (mSqlite == null)
					throw new InvalidOperationException("The connection is not open.");
				return mSqlite;
			}
		}

		public override void Open()
		{
			if (mSqlite != null)
				throw new InvalidOperationException("The connection is already open.");
			string provider = Setting("Provider");
			if (!provider.StartsWith("Microsoft.Jet.OLEDB", StringComparison.OrdinalIgnoreCase))
				throw new OleDbException("The '" + provider + "' provider is not available on this machine.", 0, "");
			if (IsText)
			{
				mSqlite = JetText.Open(DataSource);
				return;
			}
			string file = DataSource;
			if (!File.Exists(file))
				throw new OleDbException("Could not find file '" + file + "'.", 0, "3024");
			SqliteConnection sqlite = new SqliteConnection("Data Source=" + file + ";FailIfMissing=True");
			try
			{
				sqlite.Open();
			}
			catch (SqliteException e)
			{
				sqlite.Dispose();
				throw OleDbException.From(e);
			}
			mSqlite = sqlite;
		}

		public override void Close()
		{
			if (mSqlite != null)
			{
				mSqlite.Dispose();
				mSqlite = null;
			}
		}

		public new OleDbCommand CreateCommand()
		{
			return new OleDbCommand("", this);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return Sqlite.BeginTransaction(isolationLevel);
		}

		public override void ChangeDatabase(string databaseName)
		{
			throw new NotSupportedException("ChangeDatabase");
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}

		private string Setting(string name)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = mConnectionString;
			object value;
			return builder.TryGetValue(name, out value) ? Convert.ToString(value).Trim() : "";
		}
	}
}
