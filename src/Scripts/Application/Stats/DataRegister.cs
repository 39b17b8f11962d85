/*
 * Keeps the tables that map stats data types to the factories that rebuild them: by numeric type
 * id when loading a file, and by runtime type when storing new data. The static constructor
 * creates both tables first. It then scans the executing assembly for classes implementing
 * IStatsData and instantiates each one. For the data classes shown here, that instantiation runs
 * the class's static constructor, which calls back into RegisterFactory. SimpleDataFactory serves
 * any data type that has a parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Stats {
    public static class DataRegister {
        private static Dictionary<ushort, IDataFactory> statsMakers;
        private static Dictionary<Type, IDataFactory> statsMakersType;

        static DataRegister() {
            // Both tables must exist before the scan below, because the data classes register
            // themselves re-entrantly while this constructor is still running.
            DataRegister.statsMakers = new Dictionary<ushort, IDataFactory>();
            DataRegister.statsMakersType = new Dictionary<Type, IDataFactory>();

            Debug.Log("Stats.DataRegister trying to find all data types");

            // find all data structs
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Type statsType = typeof( IStatsData );
            List<IStatsData> allTypes = new List<IStatsData>();
            foreach (var type in currentAssembly.GetTypes()) {
                var interfaces = type.GetInterfaces();
                foreach( var inter in interfaces ) {
                    if( inter == statsType ) {
                        // Needs a public parameterless constructor. The instances are only
                        // counted; registration happens as a side effect of the type's static
                        // constructor running.
                        IStatsData data = (IStatsData)Activator.CreateInstance(type);
                        allTypes.Add(data);
                    }
                }
            }

            Debug.Log("Found " + allTypes.Count + " types");
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated id or type, so every data class
        /// needs its own DataId and may register only once.
        /// </summary>
        public static void RegisterFactory(IDataFactory factory) {
            DataRegister.statsMakers.Add(factory.TypeId, factory);
            DataRegister.statsMakersType.Add(factory.ForType, factory);
            Debug.Log("Registered stats data factory for " + factory.ForType);
        }

        /// <summary>
        /// Returns null when no factory has this id, and Entry.Deserialize treats that as an
        /// unknown record.
        /// </summary>
        public static IDataFactory GetFactory(ushort id) {
            IDataFactory factory;
            DataRegister.statsMakers.TryGetValue(id, out factory);
            return factory;
        }

        /// <summary>
        /// Returns null for an unregistered type, which StatsStore.StoreData turns into a warning
        /// and a false result.
        /// </summary>
        public static IDataFactory GetFactory(Type forType) {
            IDataFactory factory;
            DataRegister.statsMakersType.TryGetValue(forType, out factory);
            return factory;
        }
    }

    /// <summary>
    /// Generic factory for any IStatsData with a parameterless constructor; it carries only the
    /// type id it was given.
    /// </summary>
    public class SimpleDataFactory<T> : IDataFactory where T : IStatsData, new() {
        public SimpleDataFactory(ushort id) {
            this.id = id;
        }

        /// <summary>
        /// Builds a default instance and lets it read its own fields. The caller must already have
        /// read the entry's type id and timestamp.
        /// </summary>
        public IStatsData Deserialize(BinaryReader input, int version) {
            T data = new T();
            data.Deserialize(input, version);
            return data;
        }

        public ushort TypeId {
            get { return this.id; }
        }

        public Type ForType {
            get { return typeof(T); }
        }

        private ushort id;
    }
}
