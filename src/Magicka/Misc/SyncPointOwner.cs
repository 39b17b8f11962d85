using System.Collections.Generic;
using UnityEngine;

namespace NetworkSync
{
    /// <summary>
    /// A tool to request synchronization points, and automatically clean them up once all participants have agreed that they have reached it.
    /// </summary>
    public class SyncPointOwner
    {
        /// <summary>
        /// A delegate that is called to determine if a Sync Point is ready to progress.
        /// </summary>
        /// <param name="ids">A list of the IDs of the machines that have requested this sync point.</param>
        public delegate bool ActiveListCheckFunc(List<int> ids);
        
        /// <summary>
        /// A delegate that is called to broadcast a sync point request to all other machines.
        /// </summary>
        /// <param name="id">The ID that will be attached to the sync point request.</param>
        public delegate void SyncPointFunc(string id);

        /// <summary>
        /// A release function that is called when a sync point has been released.
        /// Sync points are released when all other participants have agreed that they are ready.
        /// </summary>
        public delegate void ReleaseFunc();

        /// <summary>
        /// A delegate that, when called, returns the ID of the current machine (for host -> 0, for clients -> unique ID).
        /// This can be used by the 2 above delegates to determine who sent the sync point message, or when this machine requests a sync point.
        /// </summary>
        public delegate int GetOwnerIdFunc();

        private List<SyncPoint> activeSyncPoints = new List<SyncPoint>();

        /// <summary>
        /// Creates a SyncPointOwner with the specified delegates.
        /// </summary>
        public SyncPointOwner(ActiveListCheckFunc checkActiveList, GetOwnerIdFunc getOwnerId, SyncPointFunc syncPointRequest)
        {
            this.checkActiveList = checkActiveList;
            this.getOwnerId = getOwnerId;
            this.syncPointRequest = syncPointRequest;
        }

        /// <summary>
        /// Checks the specified syncpoint, and releases it if it is ready to progress. Should not be called outside of SyncPointOwner or SyncPoint.
        /// </summary>
        public void CheckSyncPoint(SyncPoint point)
        {
            if (point.CheckList())
            {
                Debug.Log("Released sync point " + point.Id);
                activeSyncPoints.Remove(point);
                point.SendRelease();
            }
        }

        /// <summary>
        /// Clears all sync points in this owner. This will call the release delegate on all of them.
        /// </summary>
        public void Clear()
        {
            foreach (var a in activeSyncPoints)
            {
                a.SendRelease();
            }

            activeSyncPoints.Clear();
        }

        /// <summary>
        /// Requests the sync point with the specified id. This will broadcast the sync point request.
        /// If only one machine wants the sync point, it is sent immediately. Otherwise it will be
        /// sent when the last machine agrees that it is ready to synchronize.
        /// 
        /// This can be called multiple times with the same id. All but the first call will simply
        /// update the combined delegates and expand the active list. If checkActiveList is null,
        /// the one supplied in the constructor is used.
        /// </summary>
        /// <param name="id">The id of the sync point to request. Can be any string (ONLY one instance of this method and its events can use a given ID).</param>
        /// <param name="onReleased">The callback to call when this syncpoint is released.</param>
        /// <param name="customListCheck">The method to call when checking if this syncpoint can be released. The active list of machines with this sync point is passed as an argument.
        /// If null, the one supplied in the constructor is used.</param>
        public SyncPoint RequestSyncPoint(
            string id,
            ReleaseFunc onReleased = null,
            ActiveListCheckFunc customListCheck = null)
        {
            if (customListCheck == null)
                customListCheck = this.checkActiveList;

            foreach (var a in activeSyncPoints)
            {
                if (a.Id == id)
                {
                    Debug.Log("Requested sync point " + id + " with " + a.ActiveList.Count + " waiting");
                    a.AddToActive(getOwnerId());
                    a.SetupDelegates(onReleased, customListCheck);
                    syncPointRequest(id);

                    return a;
                }
            }

            Debug.Log("Requested sync point " + id + " as first requester");

            SyncPoint point = new SyncPoint(this, onReleased, customListCheck, id, getOwnerId());

            activeSyncPoints.Add(point);
            syncPointRequest(id);

            return point;
        }


        /// <summary>
        /// Forces a recheck of all active sync points. This can be useful if clients have dropped out midway through synchronizing.
        /// </summary>
        public void RecheckAllPoints()
        {
            if (activeSyncPoints.Count > 0)
            {
                Debug.Log("Rechecking all sync points");

                for (int i = activeSyncPoints.Count - 1; i >= 0; i--)
                {
                    if (activeSyncPoints[i].CheckList())
                    {
                        var point = activeSyncPoints[i];

                        Debug.Log("Sync point " + point.Id + " released after recheck");
                        activeSyncPoints.RemoveAt(i);
                        point.SendRelease();
                    }
                }
            }
        }

        /// <summary>
        /// Clears all sync points with the specified id. This will trigger all release methods with that id.
        /// </summary>
        public void ClearSyncPoint(string id)
        {
            for (int i = activeSyncPoints.Count - 1; i >= 0; i--)
            {
                if (activeSyncPoints[i].Id == id)
                {
                    var point = activeSyncPoints[i];

                    Debug.Log("Cleared sync point " + point.Id);
                    activeSyncPoints.RemoveAt(i);
                    point.SendRelease();
                }
            }
        }

        /// <summary>
        /// Handles a received sync point. This should be called whenever a sync point message is received by the network system.
        /// </summary>
        /// <param name="id">The ID of the received sync point.</param>
        /// <param name="playerId">The ID of the machine that sent this sync point.</param>
        public void SyncPointReceived(string id, int playerId)
        {
            Debug.Log("Received sync point " + id + " from " + playerId);
            bool found = false;

            // Check if it is ours first, this is faster in best case
            foreach (var a in activeSyncPoints)
            {
                if (a.Id == id)
                {
                    a.AddToActive(playerId);
                    CheckSyncPoint(a);

                    found = true;
                    break;
                }
            }

            // Otherwise create a dummy sync point
            if (!found)
            {
                SyncPoint point = new SyncPoint(this, null, null, id, playerId);
                activeSyncPoints.Add(point);
            }
        }

        private SyncPointFunc syncPointRequest;
        private ActiveListCheckFunc checkActiveList;
        private GetOwnerIdFunc getOwnerId;
    }
}
