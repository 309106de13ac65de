// Stand-in for System.Data.OleDb (see OleDbConnection.cs): parameters, types and errors.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public enum OleDbType
	{
		Integer = 3,
		Char = 129,
		Numeric = 131,
		VarChar = 200
	}

	public sealed class OleDbParameter : DbParameter
	{
		public OleDbParameter()
		{
		}

		public OleDbParameter(string name, OleDbType dataType)
		{
			ParameterName = name;
			OleDbType = dataType;
		}

		public OleDbParameter(string name, OleDbType dataType, int size)
			: this(name, dataType)
		{
			Size = size;
		}

		/// <summary>
		/// OleDbType and DbType are separate properties here, so setting one leaves the other
		/// unchanged; in System.Data.OleDb, setting either one also sets the other.
		/// </summary>
		public OleDbType OleDbType { get; set; }

		public override DbType DbType { get; set; }

		public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

		public override bool IsNullable { get; set; }

		public override string ParameterName { get; set; } = "";

		public override int Size { get; set; }

		public override string SourceColumn { get; set; } = "";

		public override bool SourceColumnNullMapping { get; set; }

		public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

		public override object Value { get; set; }

		/// <summary>
		/// Does nothing in this stub, while System.Data.OleDb resets the type to the one inferred
		/// from Value.
		/// </summary>
		public override void ResetDbType()
		{
		}

		/// <summary>
		/// The value converted to the parameter's type, as the provider would before binding it.
		/// </summary>
		internal object SqliteValue()
		{
			if (Value == null || Value == DBNull.Value)
				return DBNull.Value;
			switch (OleDbType)
			{
				case OleDbType.Integer:
					return Convert.ToInt32(Value, CultureInfo.InvariantCulture);
				// A Numeric value is bound as a double here, although System.Data.OleDb maps
				// OleDbType.Numeric to decimal, so fractions can round.
				case OleDbType.Numeric:
					return Convert.ToDouble(Value, CultureInfo.InvariantCulture);
				case OleDbType.Char:
				case OleDbType.VarChar:
					return Convert.ToString(Value, CultureInfo.InvariantCulture);
				default:
					return Value;
			}
		}
	}

	public sealed class OleDbParameterCollection : DbParameterCollection
	{
		private List<OleDbParameter> mItems = new List<OleDbParameter>();

		public new OleDbParameter this[int index]
		{
			get { return mItems[index]; }
			set { mItems[index] = value; }
		}

		public new OleDbParameter this[string name]
		{
			get { return mItems[IndexOf(name)]; }
			set { mItems[IndexOf(name)] = value; }
		}

		public OleDbParameter Add(OleDbParameter value)
		{
			mItems.Add(value);
			return value;
		}

		public OleDbParameter Add(string name, OleDbType dataType)
		{
			return Add(new OleDbParameter(name, dataType));
		}

		public OleDbParameter Add(string name, OleDbType dataType, int size)
		{
			return Add(new OleDbParameter(name, dataType, size));
		}

		public override int Add(object value)
		{
			Add((OleDbParameter)value);
			return mItems.Count - 1;
		}

		public override void AddRange(Array values)
		{
			foreach (object value in values)
				Add(value);
		}

		public override void Clear() { mItems.Clear(); }
		public override bool Contains(object value) { return mItems.Contains(value as OleDbParameter); }
		public override bool Contains(string value) { return IndexOf(value) >= 0; }
		public override void CopyTo(Array array, int index) { ((ICollection)mItems).CopyTo(array, index); }
		public override int Count { get { return mItems.Count; } }
		public override IEnumerator GetEnumerator() { return mItems.GetEnumerator(); }
		public override int IndexOf(object value) { return mItems.IndexOf(value as OleDbParameter); }
		public override int IndexOf(string parameterName) { return mItems.FindIndex(p => p.ParameterName == parameterName); }
		public override void Insert(int index, object value) { mItems.Insert(index, (OleDbParameter)value); }
		public override void Remove(object value) { mItems.Remove(value as OleDbParameter); }
		public override void RemoveAt(int index) { mItems.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { mItems.RemoveAt(IndexOf(parameterName)); }
		public override object SyncRoot { get { return ((ICollection)mItems).SyncRoot; } }
		protected override DbParameter GetParameter(int index) { return mItems[index]; }
		protected override DbParameter GetParameter(string parameterName) { return this[parameterName]; }
		protected override void SetParameter(int index, DbParameter value) { mItems[index] = (OleDbParameter)value; }
		protected override void SetParameter(string parameterName, DbParameter value) { this[parameterName] = (OleDbParameter)value; }
	}

	public sealed class OleDbError
	{
		internal OleDbError(string message, int nativeError, string sqlState)
		{
			Message = message;
			NativeError = nativeError;
			SQLState = sqlState;
		}

		public string Message { get; private set; }
		public int NativeError { get; private set; }
		public string SQLState { get; private set; }
	}

	public sealed class OleDbErrorCollection : IEnumerable
	{
		private List<OleDbError> mErrors = new List<OleDbError>();

		internal OleDbErrorCollection(OleDbError error)
		{
			mErrors.Add(error);
		}

		public int Count { get { return mErrors.Count; } }
		public OleDbError this[int index] { get { return mErrors[index]; } }
		public IEnumerator GetEnumerator() { return mErrors.GetEnumerator(); }
	}

	public sealed class OleDbException : DbException
	{
		// Jet's codes for a duplicate key
		private const int JetDuplicateKey = -105121349;
		private const string JetDuplicateKeyState = "3022";

		internal OleDbException(string message, int nativeError, string sqlState)
			: this(message, nativeError, sqlState, null)
		{
		}

		private OleDbException(string message, int nativeError, string sqlState, Exception inner)
			: base(message, inner)
		{
			Errors = new OleDbErrorCollection(new OleDbError(message, nativeError, sqlState));
		}

		public OleDbErrorCollection Errors { get; private set; }

		internal static OleDbException From(SqliteException e)
		{
			if (e.ErrorCode == SQLiteErrorCode.Constraint && e.Message.IndexOf("UNIQUE", StringComparison.OrdinalIgnoreCase) >= 0)
				return new OleDbException(e.Message, JetDuplicateKey, JetDuplicateKeyState, e);
			return new OleDbException(e.Message, (int)e.ErrorCode, "", e);
		}
	}
}
