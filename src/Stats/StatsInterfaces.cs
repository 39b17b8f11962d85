/*
 * Declares binary and JSON stats records, factories that rebuild a record from a reader given a
 * format version and a ushort TypeId, and an uplink that sends string data. The uplink reports
 * Success or Failure through a StatsUplinkEvent callback. The same version number is passed
 * through every Serialize and Deserialize call.
 */
using System;
using System.IO;

namespace Stats
{
    public interface IDataFactory
    {
        IStatsData Deserialize(BinaryReader input, int version);

        ushort TypeId { get; }

        Type ForType { get; }
    }

    public interface IStatsData
    {
        string Id { get; }

        bool PriorityData { get; }

        void Serialize(BinaryWriter output, int version);

        void Deserialize(BinaryReader input, int version);

        void SerializeJSON(JSONObject root);
    }

    public interface IStatsUplink
    {
        void Send(string data, StatsUplinkEvent callback);

        bool ReadyToSend { get; }
    }

    public delegate void StatsUplinkEvent(StatsUplinkResult result);

    public enum StatsUplinkResult
    {
        Success,
        Failure
    }
}
