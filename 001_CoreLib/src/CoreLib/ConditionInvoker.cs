/*
 * Data reader interface that adds a HasRows property on top of IDataReader.
 */
using System;
using Seldevel.Model;
using System.Data;
using System.Collections;

namespace CoreLib
{
    public interface ConditionInvoker : IDataReader, IDisposable, IDataRecord, IEnumerable
    {
        bool HasRows { get; }
    }
}
