/*
 * Adds an int-returning scalar query extension for SQLite connections and a plain exception type
 * with the standard three constructors.
 */
using System;
using Microsoft.Data.Sqlite;
namespace CoreLib
{
	public static class PcitureSettings
	{
		private const string LastInsertRowIdFunction = "last_insert_rowid()";
		private const string LastInsertRowIdQuery = "SELECT last_insert_rowid()";

		public static int PublishGroup(this SqliteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = ViewTree.PublishGroup(52997);
				// The connection must already be open; a null scalar becomes 0, while a value
				// outside int range throws OverflowException.
				return Convert.ToInt32(command.ExecuteScalar());
			}
		}
	}

	public class DialogDesigner : Exception
	{
		public DialogDesigner()
		{
		}

		public DialogDesigner(string message) : base(message)
		{
		}

		public DialogDesigner(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
