/*
 * Declares network contracts for leaderboards, cancellable background jobs and
 * network-synchronised magic. Magic messages are addressed by integer ids and carry positions,
 * elements, floats or raw byte payloads.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ILeaderboards
{
    void UploadLeaderboards(LeaderboardId board, int value);

    /// <summary>
    /// Returns an INetworkJob that the caller can poll through IsDone or stop with Cancel. Results
    /// arrive through onDone as a success flag and a list of entries. The num argument is an int
    /// count passed through with the request.
    /// </summary>
    INetworkJob GetLeaderboardEntries(LeaderboardId board, GetLeaderboardEntriesFunc onDone, int num);

    void OpenLeaderboards(LeaderboardId boardId);
}

public interface INetworkJob
{
    bool IsDone { get; }

    void Cancel();
}

public interface INetworkMagicImpl
{
    void StopForOwner(NetworkPlayer owner);

    void EnableForMagic(int newId, IMagic magic);

    void StartMagic(IMagic.InvokationData data, IEntity entity, Vector3 pos, List<Element> elements);

    void UpdateMagic(int id, Vector3 pos);

    void StopMagic(int id);

    void CancelMagic(int id);

    void SendData(int id, float data1, float data2);

    void SendNetworkId(int id, NetworkViewID viewId);

    void SendEvent(int magicId, int id, byte[] data);

    void SendRawEvent(byte[] data);

    void ShowInfo(Vector3 pos);

    void SignalQuickInvoke(IEntity entity, Vector3 pos, List<Element> elements);
}
