/*
 * Keeps a case-insensitive, name-keyed registry of host statistic definitions, each with a name,
 * numeric ID, relative position and default value. Every definition enters through Add, which
 * stores it as an untyped HostStatDefSurrogate, numbers it from a shared counter and exposes
 * recognized names through typed properties. CreateSubset copies chosen definitions into a new
 * collection that points back to the root collection. ScriptedHostStatDef computes a value by
 * running JavaScript in a Jint engine, fed with the current values of the other stats it names.
 * HostStatDef<T> and the surrogate convert into each other implicitly, copying name, default, ID
 * and position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Newtonsoft.Json.Linq;

using Jint;
using Jint.Native;

using Remoting;
using Utils;

using Seldevel.Model;

namespace CoreLib
{
    public class HostStatDefCollection
    {
        #region StatNames
        public const string RouteChangedKey = "RouteChanged";
        public const string HasAlertKey = "HasAlert";
        public const string ConfigNameKey = "ConfigName";
        public const string SentinelNameKey = "SentinelName";
        public const string CollectorStatusKey = "CollectorStatus";
        public const string LastLatencyKey = "LastLatency";
        public const string JitterKey = "Jitter";
        public const string AverageKey = "Average";
        public const string MinimumKey = "Minimum";
        public const string MaximumKey = "Maximum";
        public const string TotalPacketCountKey = "TotalPacketCount";
        public const string LostPacketCountKey = "LostPacketCount";
        public const string HostHopNumberKey = "HostHopNumber";
        public const string RouteLengthKey = "RouteLength";
        #endregion

        /// <summary>
        /// Keyed by Name with OrdinalIgnoreCase, so names differing only in case share one entry
        /// and the later one replaces the earlier.
        /// </summary>
        private readonly Dictionary<string, IHostStatDef> statDefs;
        /// <summary>
        /// When true, Add sets StatDefID equal to the position it hands out; when false, incoming
        /// IDs are kept as they are.
        /// </summary>
        private readonly bool assignIDs;
        /// <summary>
        /// Set only by CreateSubset, to the root of the subset chain; it stays null for collections
        /// built by the constructors.
        /// </summary>
        private HostStatDefCollection allStatDefs;
        private List<ScriptedHostStatDef> scriptedDefs = new List<ScriptedHostStatDef>();
        private HostStatDef<bool> routeChanged;
        private HostStatDef<bool> hasAlert;
        private HostStatDef<string> configName;
        private HostStatDef<string> sentinelName;
        private HostStatDef<Seldevel.Controller.CollectorStatus> collectorStatus;
        private HostStatDef<float> lastLatency;
        private HostStatDef<float> jitter;
        private HostStatDef<float> average;
        private HostStatDef<float> minimum;
        private HostStatDef<float> maximum;
        private HostStatDef<int> totalPacketCount;
        private HostStatDef<int> lostPacketCount;
        private HostStatDef<int> routeLength;
        private HostStatDef<ushort> hostHopNumber;
        /// <summary>
        /// Starts at -1 so the first Interlocked.Increment in Add yields position 0.
        /// </summary>
        private int lastPosition = -1;

        public HostStatDefCollection(bool assignIDs = false)
        {
            statDefs = new Dictionary<string, IHostStatDef>(20, StringComparer.OrdinalIgnoreCase);

            this.assignIDs = assignIDs;

            // Registers fourteen built-in definitions, each of which Add then matches by name to
            // its typed property; with assignIDs on, their IDs and positions run 0 to 13 in this
            // order.
            if (assignIDs)
            {
                Add(new HostStatDef<bool>(ViewTree.PublishGroup(70790), false));
                Add(new HostStatDef<bool>(ViewTree.PublishGroup(70773), false));
                Add(new HostStatDef<string>(ViewTree.PublishGroup(3524), string.Empty));
                Add(new HostStatDef<string>(ViewTree.PublishGroup(68690), string.Empty));
                Add(new HostStatDef<Seldevel.Controller.CollectorStatus>(ViewTree.PublishGroup(69841), Seldevel.Controller.CollectorStatus.Uninitialized));
                Add(new HostStatDef<float>(ViewTree.PublishGroup(69340), float.NaN));
                Add(new HostStatDef<float>(ViewTree.PublishGroup(68010), 0.0f));
                Add(new HostStatDef<float>(ViewTree.PublishGroup(2003), float.NaN));
                Add(new HostStatDef<float>(ViewTree.PublishGroup(68873), float.NaN));
                Add(new HostStatDef<float>(ViewTree.PublishGroup(69032), float.NaN));
                Add(new HostStatDef<int>(ViewTree.PublishGroup(68410), 0));
                Add(new HostStatDef<int>(ViewTree.PublishGroup(68257), 0));
                Add(new HostStatDef<int>(ViewTree.PublishGroup(68115), 0));
                Add(new HostStatDef<ushort>(ViewTree.PublishGroup(69872), 0));
            }
        }

        /// <summary>
        /// Chains to this(false), so no built-in definitions are added and every entry comes from
        /// the given sequence.
        /// </summary>
        public HostStatDefCollection(IEnumerable<IHostStatDef> statDefs) : this(false)
        {
            assignIDs = false;

            // Source IDs are kept because assignIDs is false, but positions are renumbered from 0
            // in enumeration order.
            foreach (var item in statDefs)
            {
                Add(HostStatDefSurrogate.FromStatDef(item));
            }
        }

        public HostStatDefCollection AllStatDefs
        {
            get { return allStatDefs; }
            private set { allStatDefs = value; }
        }

        public List<ScriptedHostStatDef> ScriptedDefs
        {
            get { return scriptedDefs; }
            private set { scriptedDefs = value; }
        }
        public HostStatDef<bool> RouteChanged
        {
            get { return routeChanged; }
            private set { routeChanged = value; }
        }
        public HostStatDef<bool> HasAlert
        {
            get { return hasAlert; }
            private set { hasAlert = value; }
        }
        public HostStatDef<string> ConfigName
        {
            get { return configName; }
            private set { configName = value; }
        }
        public HostStatDef<string> SentinelName
        {
            get { return sentinelName; }
            private set { sentinelName = value; }
        }
        public HostStatDef<Seldevel.Controller.CollectorStatus> CollectorStatus
        {
            get { return collectorStatus; }
            private set { collectorStatus = value; }
        }
        public HostStatDef<float> LastLatency
        {
            get { return lastLatency; }
            private set { lastLatency = value; }
        }
        public HostStatDef<float> Jitter
        {
            get { return jitter; }
            private set { jitter = value; }
        }
        public HostStatDef<float> Average
        {
            get { return average; }
            private set { average = value; }
        }
        public HostStatDef<float> Minimum
        {
            get { return minimum; }
            private set { minimum = value; }
        }
        public HostStatDef<float> Maximum
        {
            get { return maximum; }
            private set { maximum = value; }
        }
        public HostStatDef<int> TotalPacketCount
        {
            get { return totalPacketCount; }
            private set { totalPacketCount = value; }
        }
        public HostStatDef<int> LostPacketCount
        {
            get { return lostPacketCount; }
            private set { lostPacketCount = value; }
        }
        public HostStatDef<int> RouteLength
        {
            get { return routeLength; }
            private set { routeLength = value; }
        }
        public HostStatDef<ushort> HostHopNumber
        {
            get { return hostHopNumber; }
            private set { hostHopNumber = value; }
        }

        /// <summary>
        /// The def is registered through Disk.PublishGroup, then, if an entry with the same name
        /// (ignoring case) is present, its RelativePosition is copied into both RelativePosition
        /// and StatDefID of the scripted def, before the def is kept in ScriptedDefs.
        /// </summary>
        public void AddScriptedDef(ScriptedHostStatDef scriptedDef)
        {
            Add(Disk.PublishGroup(scriptedDef));

            IHostStatDef existing;

            statDefs.TryGetValue(scriptedDef.Name, out existing);

            if (existing != null)
            {
                scriptedDef.RelativePosition = existing.RelativePosition;
                scriptedDef.StatDefID = existing.RelativePosition;
            }

            ScriptedDefs.Add(scriptedDef);
        }

        /// <summary>
        /// Numbers the def from lastPosition, replaces any same-named entry, then points the
        /// matching typed property at it. Re-adding a name therefore gives it a new, higher
        /// position rather than reusing the old one.
        /// </summary>
        private void Add(HostStatDefSurrogate statDef)
        {
            string myName = statDef.Name;

            var position = Interlocked.Increment(ref lastPosition);

            if (assignIDs)
            {
                statDef.StatDefID = position;
            }

            statDef.RelativePosition = position;

            // Removing first lets a duplicate name overwrite the old entry; Dictionary.Add alone
            // would throw ArgumentException.
            if (statDefs.ContainsKey(myName))
            {
                statDefs.Remove(myName);
            }

            statDefs.Add(myName, statDef);

            // Each assignment goes through HostStatDef<T>'s implicit conversion from the
            // surrogate, so the typed property holds a new copy, not the object stored in
            // statDefs, with a null default becoming default(T). A name that matches none of these
            // only lives in statDefs.
            if (statDef.HasName(ViewTree.PublishGroup(3524)))
            {
                ConfigName = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(69841)))
            {
                CollectorStatus = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(68690)))
            {
                SentinelName = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(69340)))
            {
                LastLatency = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(68010)))
            {
                Jitter = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(2003)))
            {
                Average = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(68873)))
            {
                Minimum = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(69032)))
            {
                Maximum = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(68410)))
            {
                TotalPacketCount = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(68257)))
            {
                LostPacketCount = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(68115)))
            {
                RouteLength = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(69872)))
            {
                HostHopNumber = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(70773)))
            {
                HasAlert = statDef;
            }
            else if (statDef.HasName(ViewTree.PublishGroup(70790)))
            {
                RouteChanged = statDef;
            }
        }

        public IEnumerable<IHostStatDef> GetStatDefs()
        {
            return statDefs.Select(entry => entry.Value);
        }

        public IHostStatDef[] ToArray()
        {
            return statDefs.Values.ToArray();
        }

        /// <summary>
        /// Linear scan in dictionary enumeration order; returns the first def with that ID, or null
        /// when none has it.
        /// </summary>
        public IHostStatDef FindByID(int statDefID)
        {
            foreach (var item in statDefs)
            {
                if (statDefID == item.Value.StatDefID)
                {
                    return item.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for an unknown name, where the indexer below throws instead.
        /// </summary>
        public IHostStatDef FindByName(string name)
        {
            IHostStatDef statDef;

            if (statDefs.TryGetValue(name, out statDef))
            {
                return statDef;
            }

            return null;
        }

        public IHostStatDef this[string name]
        {
            get
            {
                var statDef = FindByName(name);

                if (statDef != null)
                {
                    return statDef;
                }

                // The exception message is built from the requested name placed between two text
                // parts.
                throw new Exception(ProcessInfo.PublishGroup(ViewTree.PublishGroup(70815), name, ViewTree.PublishGroup(70836)));
            }
        }

        /// <summary>
        /// The subset is built with assignIDs false, so copied defs keep their IDs while positions
        /// restart at 0 in the order given; for IDs [5, 2] the def with ID 5 gets position 0 and
        /// the one with ID 2 gets position 1.
        /// </summary>
        public HostStatDefCollection CreateSubset(int[] statDefIDs)
        {
            var subset = new HostStatDefCollection();

            subset.AllStatDefs = this;

            // Walks up the AllStatDefs chain so a subset of a subset still refers to the root
            // collection, not to the intermediate one.
            while (subset.AllStatDefs.AllStatDefs != null)
            {
                subset.AllStatDefs = subset.AllStatDefs.AllStatDefs;
            }

            // A null array copies every definition, in dictionary enumeration order.
            if (statDefIDs == null)
            {
                foreach (var item in GetStatDefs())
                {
                    HostStatDefSurrogate def = HostStatDefSurrogate.FromStatDef(item);
                    subset.Add(def);
                }
            }
            else
            {
                foreach (var statDefIndex in statDefIDs)
                {
                    HostStatDefSurrogate def = HostStatDefSurrogate.FromStatDef(FindByID(statDefIndex));
                    subset.Add(def);
                }
            }

            return subset;
        }

        /// <summary>
        /// IDs come back in the same enumeration order as GetStatDefs.
        /// </summary>
        public int[] GetStatDefIDs()
        {
            var scriptForEvaluation = GetStatDefs();
            var ids = scriptForEvaluation.Select(statDef => statDef.StatDefID);

            return ids.ToArray();
        }
    }    

    [HasSurrogateType(typeof(HostStatDefSurrogate))]
    public class ScriptedHostStatDef : IHostStatDef
    {
        private int statDefID;
        private string name;
        private TypeCode typeCode;
        private readonly Engine engine;
        private readonly JObject settings;
        private readonly string[] statsNeeded;
        private object defaultValue;
        private int relativePosition;

        /// <summary>
        /// Reads the list of needed stats, the name and the type code from the settings, then runs
        /// the script text from the settings in a new Jint engine so its global functions exist for
        /// later Invoke calls in Evaluate. settings must be stored before the StatsNeeded line,
        /// which reads it through the Settings property.
        /// </summary>
        public ScriptedHostStatDef(JObject settings)
        {
            engine = new Engine();
            this.settings = settings;
            statsNeeded = MemoryCollection.PublishGroup(Settings[ViewTree.PublishGroup(71013)]).Values<string>().ToArray();
            Name = settings.Value<string>(ViewTree.PublishGroup(2339));
            TypeCode = DatabaseCollectionSymbolDictionary.PublishGroup(Type.GetTypeFromHandle(ActivatorLayout.PublishGroup()));
            Engine.Execute(settings.Value<string>(ViewTree.PublishGroup(11193)));
        }

        #region IHostStatDef
        public int StatDefID
        {
            get { return statDefID; }
            set { statDefID = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public TypeCode TypeCode
        {
            get { return typeCode; }
            set { typeCode = value; }
        }
        public object DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }
        public int RelativePosition
        {
            get { return relativePosition; }
            set { relativePosition = value; }
        }
        #endregion

        private Engine Engine
        {
            get { return engine; }
        }

        private JObject Settings
        {
            get { return settings; }
        }

        private string[] StatsNeeded
        {
            get { return statsNeeded; }
        }

        /// <summary>
        /// Each needed stat's current value from config is set as a JavaScript global under that
        /// stat's name, then a script function is invoked and its result converted. The lock
        /// serializes callers because one engine, and its globals, is shared by every call on this
        /// def.
        /// </summary>
        public object Evaluate(ConfigEditor config)
        {
            lock (Engine)
            {
                JsValue result;

                foreach (var item in StatsNeeded)
                {
                    var statDef = config.StatDefs[item];
                    var value = config[statDef];
                    Engine.SetValue(item ?? "", value);
                }

                result = Engine.Invoke(ViewTree.PublishGroup(70887), new ConnectionSerializer());

                // Within this branch a numeric result is returned as a boxed double and a string
                // as a string; any other kind of result throws.
                if (RegistryList.PublishGroup(result, SymbolType.colorInstance))
                {
                    if (result.IsNumber())
                    {
                        return result.AsNumber();
                    }

                    if (result.IsString())
                    {
                        return result.AsString();
                    }

                    throw new Exception(ViewTree.PublishGroup(70916));
                }

                return PackageInfo.colorInstance;
            }
        }

        /// <summary>
        /// TypeCode is not copied; the surrogate derives it from the default value, and with a null
        /// default it keeps its own unset field.
        /// </summary>
        public static implicit operator HostStatDefSurrogate(ScriptedHostStatDef def)
        {
            return new HostStatDefSurrogate(def.Name, def.DefaultValue)
            {
                StatDefID = def.StatDefID,
                RelativePosition = def.RelativePosition
            };
        }
    }

    /// <summary>
    /// Typed definition whose TypeCode always comes from T, so it cannot be assigned.
    /// </summary>
    [HasSurrogateType(typeof(HostStatDefSurrogate))]
    public class HostStatDef<T> : IHostStatDef
    {
        private T defaultValue;
        private int statDefID;
        private string name;
        private int relativePosition;

        public HostStatDef(string name, T defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        #region IHostStatDef and ICommonStatDef
        public T DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        /// <summary>
        /// The untyped setter casts to T, so it takes only values that cast to T.
        /// </summary>
        object IHostStatDef.DefaultValue
        {
            get { return DefaultValue; }
            set { DefaultValue = (T)value; }
        }

        public int StatDefID
        {
            get { return statDefID; }
            set { statDefID = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public TypeCode TypeCode
        {
            get { return DatabaseCollectionSymbolDictionary.PublishGroup(typeof(T)); }
            set { throw new InvalidOperationException(); }
        }

        public int RelativePosition
        {
            get { return relativePosition; }
            set { relativePosition = value; }
        }
        #endregion

        /// <summary>
        /// A null default on the surrogate becomes default(T); any other default is cast to T.
        /// </summary>
        public static implicit operator HostStatDef<T>(HostStatDefSurrogate def)
        {
            return new HostStatDef<T>(def.Name, def.DefaultValue != null ? (T)def.DefaultValue : default(T))
            {
                StatDefID = def.StatDefID,
                RelativePosition = def.RelativePosition
            };
        }

        public static implicit operator HostStatDefSurrogate(HostStatDef<T> def)
        {
            return new HostStatDefSurrogate(def.Name, def.DefaultValue)
            {
                StatDefID = def.StatDefID,
                RelativePosition = def.RelativePosition
            };
        }

        /// <summary>
        /// The fallback is returned only when hostStat is null; otherwise GetValue receives
        /// default(T), not the fallback.
        /// </summary>
        public T this[IRouteHostStat hostStat, T fallback = default(T)]
        {
            get
            {
                if (hostStat == null)
                {
                    return fallback;
                }

                return hostStat.GetValue<T>(this, default(T));
            }

            set
            {
                hostStat.SetValue<T>(this, value);
            }
        }
    }

    /// <summary>
    /// Untyped form of a definition that the typed and scripted defs convert to and that
    /// HostStatDefCollection stores.
    /// </summary>
    [ConstructClass(ConstructType.InaccessibleStandard)]
    public class HostStatDefSurrogate : IHostStatDef
    {
        private TypeCode typeCode;
        private string name;
        private int statDefID;
        private int relativePosition;
        private object defaultValue;

        public HostStatDefSurrogate()
        {
        }

        public HostStatDefSurrogate(string name, object defaultValue)
        {
            Name = name;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// With a non-null default the type code follows the default's runtime type and ignores the
        /// stored field; for example a float default reports the float code even if something else
        /// was assigned.
        /// </summary>
        public TypeCode TypeCode
        {
            get
            {
                var x = DefaultValue;
                return x == null ? typeCode : DatabaseCollectionSymbolDictionary.PublishGroup(x.GetType());
            }
            set { typeCode = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public int StatDefID
        {
            get { return statDefID; }
            set { statDefID = value; }
        }        

        /// <summary>
        /// Case-insensitive, matching the comparer of the collection's dictionary.
        /// </summary>
        public bool HasName(string otherName)
        {
            return Name.Equals(otherName, StringComparison.OrdinalIgnoreCase);
        }

        public int RelativePosition
        {
            get { return relativePosition; }
            set { relativePosition = value; }
        }

        public object DefaultValue
        {
            get { return defaultValue; }
            set { defaultValue = value; }
        }

        /// <summary>
        /// Copies name, default, ID and position; no type code is carried over, so it is derived
        /// again from the default.
        /// </summary>
        public static HostStatDefSurrogate FromStatDef(IHostStatDef statDef)
        {
            return new HostStatDefSurrogate(statDef.Name, statDef.DefaultValue)
            {
                StatDefID = statDef.StatDefID,
                RelativePosition = statDef.RelativePosition,
            };
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Two defs are equal when they share StatDefID and TypeCode; names are not compared. A
        /// null result from PathFactory.PublishGroup counts as not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var def = PathFactory.PublishGroup(obj);
            if (def == null) return false;
            if (def.StatDefID != StatDefID)
                return false;
            if (def.TypeCode != TypeCode)
                return false;
            return true;
        }

        /// <summary>
        /// Hashing only on StatDefID keeps equal defs, which always share an ID, in the same hash
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return StatDefID.GetHashCode();
        }
    }
}
