// Stand-in for System.Data.OleDb (see OleDbConnection.cs): the Jet functions that the
// project's SQL uses and SQLite lacks, registered for every SQLite connection.
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal static class JetFunctions
	{
		internal static void Register()
		{
			SqliteFunction.RegisterFunction(typeof(Mid));
			SqliteFunction.RegisterFunction(typeof(Int));
			SqliteFunction.RegisterFunction(typeof(Left));
			SqliteFunction.RegisterFunction(typeof(Format));
		}

		private static bool IsNull(object value)
		{
			return value == null || value is DBNull;
		}

		/// <summary>MID(text, start[, length]): start counts from 1.</summary>
		[SqliteFunction(Name = "MID", Arguments = -1, FuncType = FunctionType.Scalar)]
		private class Mid : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (IsNull(args[0]))
					return DBNull.Value;
				string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
				int start = Math.Min(Convert.ToInt32(args[1]) - 1, text.Length);
				int length = args.Length > 2 ? Math.Min(Convert.ToInt32(args[2]), text.Length - start) : text.Length - start;
				return text.Substring(start, length);
			}
		}

		/// <summary>INT(number): the largest integer not above the number.</summary>
		[SqliteFunction(Name = "INT", Arguments = 1, FuncType = FunctionType.Scalar)]
		private class Int : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (IsNull(args[0]))
					return DBNull.Value;
				return (long)Math.Floor(Convert.ToDouble(args[0], CultureInfo.InvariantCulture));
			}
		}

		/// <summary>LEFT(text, length).</summary>
		[SqliteFunction(Name = "LEFT", Arguments = 2, FuncType = FunctionType.Scalar)]
		private class Left : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (IsNull(args[0]))
					return DBNull.Value;
				string text = Convert.ToString(args[0], CultureInfo.InvariantCulture);
				return text.Substring(0, Math.Min(Convert.ToInt32(args[1]), text.Length));
			}
		}

		/// <summary>FORMAT(value): the value as text, a number without trailing zeros.</summary>
		[SqliteFunction(Name = "FORMAT", Arguments = 1, FuncType = FunctionType.Scalar)]
		private class Format : SqliteFunction
		{
			public override object Invoke(object[] args)
			{
				if (IsNull(args[0]))
					return DBNull.Value;
				return Convert.ToString(args[0], CultureInfo.InvariantCulture);
			}
		}
	}
}
