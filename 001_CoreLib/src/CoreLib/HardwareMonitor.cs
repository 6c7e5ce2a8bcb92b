using System;
using System.Linq;
using System.Text;
using Remoting;
using Utils;
using Seldevel.Model;

using System.Numerics;

namespace CoreLib
{
    /// <summary>
    /// A class modeling a set of statistics associated with a network location at a
    /// particular point in time.
    /// </summary>
    [ConstructClass(ConstructType.Serializable | ConstructType.Equatable)]
    public class ConfigEditor : IRouteHostStat, IDisposable
    {
        /// <summary>
        /// The parameterless form leaves StatDefs null, so _stats stays empty and any indexed
        /// access throws until StatDefs is set and the values are cleared or loaded.
        /// </summary>
        public ConfigEditor()
        {
            _stats = new object[0];
            RangeStart = DateTime.MinValue;
            RangeEnd = DateTime.MinValue;
        }

        /// <summary>
        /// StatDefs must be assigned before Clear, which throws when it is null and sizes _stats
        /// from it.
        /// </summary>
        public ConfigEditor(int hostID, DriveInvoker hostStatusMode, HostStatDefCollection statDefs) : this()
        {
            HostID = hostID;
            HostStatusMode = hostStatusMode;
            StatDefs = statDefs;
            Clear();
        }

        // ------------- Properties ---------------

        private int _hostID;
        private HostStatDefCollection _statDefs;
        private DriveInvoker _hostStatMode;
        private object[] _stats;
        private DateTime _rangeStart;
        private DateTime _rangeEnd;

        /// <summary>
        /// A unique number used to identify the associated host.
        /// </summary>
        public int HostID { get { return _hostID; } set { _hostID = value; } }

        /// <summary>
        /// The collection of statistics being represented.
        /// </summary>
        public HostStatDefCollection StatDefs { get { return _statDefs; } set { _statDefs = value; } }

        /// <summary>
        /// Whether the statistics measure a hop or path.
        /// </summary>
        public DriveInvoker HostStatusMode { get { return _hostStatMode; } set { _hostStatMode = value; } }

        /// <summary>
        /// The timestamp marking the beginning of the recording interval in which these stats
        /// were compiled.
        /// </summary>
        public DateTime RangeStart { get { return _rangeStart; } set { _rangeStart = value; } }

        /// <summary>
        /// The timestamp marking the end of the recording interval in which these stats
        /// were compiled.
        /// </summary>
        public DateTime RangeEnd { get { return _rangeEnd; } set { _rangeEnd = value; } }

        /// <summary>
        /// The individual statistical measurements.
        /// </summary>
        public byte[] StatValues
        {
            // Each read serializes _stats again, so the caller always gets a new array and changes
            // to it do not affect this object.
            get { return ToByteArray(); }
            set { LoadFromByteArray(value); }
        }

        // ------------- Methods ---------------

        private void LoadFromByteArray(byte[] serializedState)
        {
            // With defs present the values are first reset to defaults, but a non-empty payload
            // then replaces the whole array, so its length comes from the payload and not from
            // StatDefs.
            if (StatDefs != null)
                Clear();

            // A null or empty payload leaves an empty array, even when StatDefs were set and Clear
            // had just filled the defaults.
            if (serializedState == null || serializedState.Length == 0)
            {
                _stats = new object[0];
                return;
            }

            // The contractless resolver returns primitives in their wire form, such as a small
            // integer read back as a byte, which is why GetValue converts instead of only casting.
            _stats = MessagePack.MessagePackSerializer.Deserialize<object[]>(serializedState, MessagePack.Resolvers.ContractlessStandardResolver.Instance);
        }

        private byte[] ToByteArray()
        {
            // An empty array is written as zero bytes instead of an encoded empty array, which
            // matches how LoadFromByteArray treats an empty payload.
            if (_stats.Length == 0)
                return new byte[0];

            return MessagePack.MessagePackSerializer.NonGeneric.Serialize(typeof(object[]), _stats, MessagePack.Resolvers.ContractlessStandardResolver.Instance);
        }

        /// <summary>
        /// Returns the stat value for <paramref name="columnType"/>. If the underlying type of the Stat value is an
        /// Enum, then the result is the standard underlying value.
        /// </summary>
        /// <typeparam name="T">The conceptual type of the Stat, and the type to which the returned value is cast.</typeparam>
        /// <param name="columnType">The statistic whose value is in question.</param>
        /// <param name="defaultValue">A default return value.</param>
        /// <returns>A statistic valued associated with the given column.</returns>
        public T GetValue<T>(HostStatDef<T> columnType, T defaultValue = default(T))
        {
            if (columnType == null)
                return defaultValue;

            // RelativePosition must lie within _stats, otherwise the array lookup throws; a null
            // column returns the default.
            var boxed = _stats[columnType.RelativePosition];
            if (boxed == null)
                return defaultValue;

            if (boxed is T)
                return (T) boxed;

            // Enum targets are converted to the enum's underlying integral type, because
            // Convert.ChangeType cannot produce an enum directly.
            if (typeof(T).IsEnum)
                return (T)Convert.ChangeType(boxed, Enum.GetUnderlyingType(typeof(T)));

            return (T) Convert.ChangeType(boxed, typeof(T));
        }

        /// <summary>
        /// Returns the stat value for <paramref name="columnType"/>. If the underlying type of the Stat value is an
        /// Enum, then the result is the standard underlying value.
        /// </summary>
        /// <typeparam name="T">The conceptual type of the Stat, and the type to which the returned value is cast.</typeparam>
        /// <param name="columnType">The type of statistic whose value is in question.</param>
        /// <param name="defaultValue">A default return value.</param>
        /// <returns>A statistic valued associated with the given column.</returns>
        public T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T))
        {
            if (columnType == null)
                return defaultValue;

            var boxed = _stats[columnType.RelativePosition];
            if (boxed == null)
                return defaultValue;

            if (boxed is T)
                return (T)boxed;

            // This is null when T is not a Nullable type.
            var nullableToCheckPrem = Nullable.GetUnderlyingType(typeof(T));

            if(nullableToCheckPrem.IsPrimitive)
            {
                if (nullableToCheckPrem.IsAssignableFrom(boxed.GetType()))
                    return (T)boxed;

                return (T)Convert.ChangeType(boxed, nullableToCheckPrem);
            }

            try
            {
                return (T)Convert.ChangeType(boxed, typeof(T));
            }
            catch(Exception e)
            {
                // The rethrow keeps the conversion failure as the inner exception and adds the
                // column name, the requested type and the stored type.
                throw new ArgumentException(string.Format(ViewTree.PublishGroup(71416), columnType.Name, typeof(T), boxed.GetType()), e);
            }
        }

        /// <summary>
        /// Sets the stat value for <paramref name="columnType"/>.
        /// </summary>
        public void SetValue<T>(HostStatDef<T> columnType, T value)
        {
            // A null column is ignored without error, unlike the non-generic overload, which
            // dereferences it.
            if (columnType != null)
                _stats[columnType.RelativePosition] = value;
        }

        /// <summary>
        /// Sets the stat value for <paramref name="columnType"/>.
        /// </summary>
        public void SetValue(IHostStatDef columnType, object value)
        {
            _stats[columnType.RelativePosition] = value;
        }

        /// <summary>
        /// Indexer that maps from IHostStatDef to statistical value.
        /// </summary>
        public object this[IHostStatDef ColumnType]
        {
            get 
            {
                // A null column reads as null and a null column write is ignored, which lets
                // FindXmlFile and ToString run with unset StatDefs entries.
                if (ColumnType == null)
                    return null;

                return _stats[ColumnType.RelativePosition];
            }
            set 
            {
                if(ColumnType != null)
                    _stats[ColumnType.RelativePosition] = value;
            }
        }

        /// <summary>
        /// Resets the statistical values to their defaults.
        /// </summary>
        private void Clear()
        {
            if (StatDefs == null)
                throw new Exception(ViewTree.PublishGroup(71626));

            // The column set is enumerated twice, once to count it and once to fill defaults, so
            // it must give the same columns both times.
            var columns = StatDefs.GetStatDefs();
            // The array length equals the column count, so each column's RelativePosition is
            // expected to be below that count.
            _stats = new object[columns.Count()];
            
            foreach (var column in columns) 
                this[column] = column.DefaultValue;
        }

        public string FindXmlFile()
        {
            var result = new StringBuilder();
            result.Append(ViewTree.PublishGroup(71747));
            result.AppendFormat(ViewTree.PublishGroup(71780), this[StatDefs.Jitter], this[StatDefs.Average], this[StatDefs.Minimum], this[StatDefs.Maximum], this[StatDefs.LastLatency]);
            return result.ToString();
        }

        public override string ToString()
        {
            var ip = HostID;
            return string.Format(ViewTree.PublishGroup(71974), ip, this[StatDefs.LastLatency], this[StatDefs.Average], this[StatDefs.Minimum], this[StatDefs.Maximum], this[StatDefs.Jitter]);
        }

        public void ClearStats()
        {
            Clear();
        }

        public object DisableDatabase()
        {
            // This is a shallow copy, so the clone shares the same _stats array and StatDefs
            // instance as the original.
            return this.MemberwiseClone();
        }
        #region IDisposable Support
        private bool _disposed = false;

        /// <summary>
        /// There is nothing to release; disposal only sets the flag, and the flag is never read.
        /// </summary>
        protected virtual void PublishGroup(bool disposing)
        {
            if (!_disposed)
                _disposed = true;
        }

        public void Dispose()
        {
            PublishGroup(true);
        }
        #endregion
    }

    /// <summary>
    /// An indexable collection of host statistics for the hosts of a route.
    /// </summary>
    [ConstructClass(ConstructType.Serializable | ConstructType.Equatable)]
    public class MenuSet : IRouteHostStats, IDisposable
    {
        // ------------ Constructors ---------------

        public MenuSet()
        {

        }

        // ------------ Properties -------------

        private int[] _routeHosts;
        private IRouteHostStat[] _stats;

        /// <summary>
        /// The HostIDs associated with Stats.
        /// </summary>
        public int[] RouteHosts { get { return _routeHosts; } set { _routeHosts = value; } }

        /// <summary>
        /// The statistics.
        /// </summary>
        public IRouteHostStat[] Stats { get { return _stats; } set { _stats = value; } }

        /// <summary>
        /// Convenience method to update the StatDefs of each Stat
        /// element in the collection.
        /// </summary>
        public void SetStatDefs(HostStatDefCollection statDefs)
        {
            if (Stats != null)
            {
                var array = Stats;
                // Every element is dereferenced, so Stats must contain no null entries.
                for (var i = 0; i < array.Count(); i++)
                    array[i].StatDefs = statDefs;
            }
        }

        // Disposal...
        private bool _disposed;

        protected virtual void PublishGroup(bool disposing)
        {
            if(!_disposed)
            {
                if (disposing)
                    DirectoryManagerSymbolDictionary.QuoteDrive(Stats, stat => stat.Dispose());

                _disposed = true;
            }
        }

        public void Dispose()
        {
            PublishGroup(true);
        }
    }
}
