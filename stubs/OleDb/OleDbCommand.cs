// Stand-in for System.Data.OleDb (see OleDbConnection.cs): commands, readers and adapters over SQLite.
// Positional '?' parameters are bound in the order of the Parameters collection.
using System.Collections;
using System.Data.Common;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public sealed class OleDbCommand : DbCommand
	{
		private string mCommandText = "";
		private OleDbConnection mConnection;
		private OleDbParameterCollection mParameters = new OleDbParameterCollection();

		public OleDbCommand()
		{
		}

		public OleDbCommand(string cmdText)
		{
			mCommandText = cmdText;
		}

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			mCommandText = cmdText;
			mConnection = connection;
		}

		public override string CommandText
		{
			get { return mCommandText; }
			set { mCommandText = value; }
		}

		/// <summary>
		/// Defaults to 0 and is never passed to SQLite, so no command times out; in
		/// System.Data.OleDb it defaults to 30 seconds.
		/// </summary>
		public override int CommandTimeout { get; set; }

		/// <summary>
		/// Defaults to 0, not CommandType.Text as in System.Data.OleDb, and nothing reads it: every
		/// command runs as SQL text.
		/// </summary>
		public override CommandType CommandType { get; set; }

		public new OleDbConnection Connection
		{
			get { return mConnection; }
			set { mConnection = value; }
		}

		protected override DbConnection DbConnection
		{
			get { return mConnection; }
			set { mConnection = (OleDbConnection)value; }
		}

		public new OleDbParameterCollection Parameters { get { return mParameters; } }

		protected override DbParameterCollection DbParameterCollection { get { return mParameters; } }

		protected override DbTransaction DbTransaction { get; set; }

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource { get; set; }

		/// <summary>
		/// Does nothing here, while System.Data.OleDb asks the provider to stop the running
		/// command.
		/// </summary>
		public override void Cancel()
		{
		}

		// SQLite prepares each statement when it runs.
		public override void Prepare()
		{
		}

		protected override DbParameter CreateDbParameter()
		{
			return new OleDbParameter();
		}

		public new OleDbDataReader ExecuteReader()
		{
			return (OleDbDataReader)ExecuteDbDataReader(CommandBehavior.Default);
		}

		public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
		{
			return (OleDbDataReader)ExecuteDbDataReader(behavior);
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			SqliteCommand command = ToSqlite();
			try
			{
				return new OleDbDataReader(command.ExecuteReader(behavior & ~CommandBehavior.CloseConnection),
					(behavior & CommandBehavior.CloseConnection) != 0 ? mConnection : null);
			}
			catch (SqliteException e)
			{
				command.Dispose();
				throw OleDbException.From(e);
			}
		}

		public override int ExecuteNonQuery()
		{
			return Run(command => command.ExecuteNonQuery());
		}

		public override object ExecuteScalar()
		{
			return Run(command => command.ExecuteScalar());
		}

		private T Run<T>(Func<SqliteCommand, T> execute)
		{
			using (SqliteCommand command = ToSqlite())
			{
				try
				{
					return execute(command);
				}
				catch (SqliteException e)
				{
					throw OleDbException.From(e);
				}
			}
		}

		private static bool IsCall(string text, int i, string name)
		{
			return string.Compare(text, i, name + "(", 0, name.Length + 1, StringComparison.OrdinalIgnoreCase) == 0
				&& (i == 0 || !(char.IsLetterOrDigit(text[i - 1]) || text[i - 1] == '_' || text[i - 1] == '.'));
		}

		/// <summary>
		/// The SQLite command: each '?' outside quotes and brackets becomes @p0, @p1, ...
		/// bound to the parameter at that position.
		/// </summary>
		private SqliteCommand ToSqlite()
		{
			if (mConnection == null)
				throw new InvalidOperationException("The command has no connection.");
			StringBuilder sql = new StringBuilder();
			char quote = '\0';
			int count = 0;
			for (int i = 0; i < mCommandText.Length; i++)
			{
				char c = mCommandText[i];
				if (quote != '\0')
				{
					if (c == quote)
						quote = '\0';
				}
				else if (c == '\'' || c == '"')
					quote = c;
				else if (c == '[')
					quote = ']';
				else if (c == '?')
				{
					sql.Append("@p" + count++);
					continue;
				}
				else if (IsCall(mCommandText, i, "LEFT"))
				{
					// LEFT is a keyword of SQLite's joins: Jet's LEFT(text, length) is called by its quoted name
					sql.Append("[LEFT]");
					i += 3;
					continue;
				}
				sql.Append(c);
			}
			string text = mConnection.IsText ? JetText.QuoteFileNames(sql.ToString()) : sql.ToString();
			SqliteCommand command = new SqliteCommand(text, mConnection.Sqlite);
			if (DbTransaction != null)
				command.Transaction = (SqliteTransaction)DbTransaction;
			// Binds only up to the smaller of the '?' count and the Parameters count; parameter
			// names play no part. For example, two '?' and three parameters bind @p0 and @p1 from
			// the first two, and the third is ignored.
			for (int i = 0; i < count && i < mParameters.Count; i++)
				command.Parameters.Add(new SqliteParameter("@p" + i, mParameters[i].SqliteValue()));
			return command;
		}
	}

	public sealed class OleDbDataReader : DbDataReader
	{
		private DbDataReader mReader;
		// closed with the reader (CommandBehavior.CloseConnection)
		private OleDbConnection mConnection;

		internal OleDbDataReader(DbDataReader reader, OleDbConnection connection)
		{
			mReader = reader;
			mConnection = connection;
		}

		public override int Depth { get { return mReader.Depth; } }
		public override int FieldCount { get { return mReader.FieldCount; } }
		public override bool HasRows { get { return mReader.HasRows; } }
		public override bool IsClosed { get { return mReader.IsClosed; } }
		public override int RecordsAffected { get { return mReader.RecordsAffected; } }
		public override object this[int ordinal] { get { return mReader[ordinal]; } }
		public override object this[string name] { get { return mReader[name]; } }
		public override bool GetBoolean(int ordinal) { return mReader.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return mReader.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return mReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return mReader.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return mReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return mReader.GetDataTypeName(ordinal); }
		public override DateTime GetDateTime(int ordinal) { return mReader.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return mReader.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return mReader.GetDouble(ordinal); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
		public override Type GetFieldType(int ordinal) { return mReader.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return mReader.GetFloat(ordinal); }
		public override Guid GetGuid(int ordinal) { return mReader.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return mReader.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return mReader.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return mReader.GetInt64(ordinal); }
		public override string GetName(int ordinal) { return mReader.GetName(ordinal); }
		public override int GetOrdinal(string name) { return mReader.GetOrdinal(name); }
		public override DataTable GetSchemaTable() { return mReader.GetSchemaTable(); }
		public override string GetString(int ordinal) { return mReader.GetString(ordinal); }
		public override object GetValue(int ordinal) { return mReader.GetValue(ordinal); }
		public override int GetValues(object[] values) { return mReader.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return mReader.IsDBNull(ordinal); }
		public override bool NextResult() { return mReader.NextResult(); }
		public override bool Read() { return mReader.Read(); }
		public override void Close()
		{
			mReader.Close();
			if (mConnection != null)
				mConnection.Close();
		}
	}

	public sealed class OleDbDataAdapter : DbDataAdapter
	{
		public OleDbDataAdapter()
		{
		}

		public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
		{
			SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
		}

		public new OleDbCommand SelectCommand
		{
			get { return (OleDbCommand)base.SelectCommand; }
			set { base.SelectCommand = value; }
		}

		public new OleDbCommand InsertCommand
		{
			get { return (OleDbCommand)base.InsertCommand; }
			set { base.InsertCommand = value; }
		}

		public new OleDbCommand UpdateCommand
		{
			get { return (OleDbCommand)base.UpdateCommand; }
			set { base.UpdateCommand = value; }
		}
	}
}
