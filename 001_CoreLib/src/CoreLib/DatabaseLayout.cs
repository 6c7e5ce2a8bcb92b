/*
 * Wraps a SqliteDataReader as IDataReader and IEnumerable, forwarding every member straight to it
 * with no checks or conversions of its own. Wrapper and reader share one cursor. A caller must
 * call Read and get true before using the getters, and must call Read again to reach the next row.
 * Closing or disposing the wrapper closes or disposes the wrapped reader, so only one of the two
 * needs disposing.
 */
using System;
using System.Collections;
using System.Data;
using Microsoft.Data.Sqlite;


namespace CoreLib
{
	public class DatabaseLayout : ConditionInvoker, IDataReader, IEnumerable
	{
		private readonly SqliteDataReader _reader;
		private readonly FormQueue _comm;

		/// <summary>
		/// Neither argument is checked for null, so a null reader only fails at the first forwarded
		/// call.
		/// </summary>
		public DatabaseLayout(SqliteDataReader reader, FormQueue comm)
		{
			_reader = reader;
			_comm = comm;
		}

		public bool HasRows
		{
			get
			{
				return _reader.HasRows;
			}
		}

		public bool GetBoolean(int i)
		{
			return _reader.GetBoolean(i);
		}

		public byte GetByte(int i)
		{
			return _reader.GetByte(i);
		}

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			return _reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
		}

		public char GetChar(int i)
		{
			return _reader.GetChar(i);
		}

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			return _reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
		}

		public IDataReader GetData(int i)
		{
			return _reader.GetData(i);
		}

		public string GetDataTypeName(int i)
		{
			return _reader.GetDataTypeName(i);
		}

		public DateTime GetDateTime(int i)
		{
			return _reader.GetDateTime(i);
		}

		public decimal GetDecimal(int i)
		{
			return _reader.GetDecimal(i);
		}

		public double GetDouble(int i)
		{
			return _reader.GetDouble(i);
		}

		public Type GetFieldType(int i)
		{
			return _reader.GetFieldType(i);
		}

		public float GetFloat(int i)
		{
			return _reader.GetFloat(i);
		}

		public Guid GetGuid(int i)
		{
			return _reader.GetGuid(i);
		}

		public short GetInt16(int i)
		{
			return _reader.GetInt16(i);
		}

		public int GetInt32(int i)
		{
			return _reader.GetInt32(i);
		}

		public long GetInt64(int i)
		{
			return _reader.GetInt64(i);
		}

		public string GetName(int i)
		{
			return _reader.GetName(i);
		}

		public int GetOrdinal(string name)
		{
			return _reader.GetOrdinal(name);
		}

		public string GetString(int i)
		{
			return _reader.GetString(i);
		}

		public object GetValue(int i)
		{
			return _reader.GetValue(i);
		}

		public int GetValues(object[] values)
		{
			return _reader.GetValues(values);
		}

		public bool IsDBNull(int i)
		{
			return _reader.IsDBNull(i);
		}

		public int FieldCount
		{
			get
			{
				return _reader.FieldCount;
			}
		}

		/// <summary>
		/// Both indexers return raw boxed values, and the reader resolves the ordinal or the column
		/// name.
		/// </summary>
		public object this[int i] => _reader[i];

		public object this[string name] => _reader[name];

		public void Close()
		{
			_reader.Close();
		}

		public DataTable GetSchemaTable()
		{
			return _reader.GetSchemaTable();
		}

		/// <summary>
		/// After moving to the next result set of a multi-statement command, Read must be called
		/// again before that set's rows can be read.
		/// </summary>
		public bool NextResult()
		{
			return _reader.NextResult();
		}

		/// <summary>
		/// Advances the shared cursor. False means the current result set has no more rows, and the
		/// getters then have no row to read.
		/// </summary>
		public bool Read()
		{
			return _reader.Read();
		}

		public int Depth
		{
			get
			{
				return _reader.Depth;
			}
		}

		public bool IsClosed
		{
			get
			{
				return _reader.IsClosed;
			}
		}

		public int RecordsAffected
		{
			get
			{
				return _reader.RecordsAffected;
			}
		}

		/// <summary>
		/// Enumeration goes through the reader itself, so it advances the same cursor that Read
		/// uses.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _reader.GetEnumerator();
		}

		public void Dispose()
		{
			_reader.Dispose();
		}
	}
}
