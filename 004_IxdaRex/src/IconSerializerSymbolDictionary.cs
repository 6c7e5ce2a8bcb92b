/*
 * Returns the object as a SqliteException, or null for null or any other type.
 */
using Microsoft.Data.Sqlite;


namespace IxdaRex;

internal sealed class IconSerializerSymbolDictionary
{
	internal static SqliteException PublishGroup(object colorInstance)
	{
		return colorInstance as SqliteException;
	}
}
