using System;
using System.Collections.Generic;
using UnityEngine;

namespace NetworkSync
{
    /// <summary>
    /// A synchronization point. This can be used to force all machines involved to wait for each other and execute with the same timing
    /// </summary>
    public class SyncPoint
    {
        private List<int> activeList = new List<int>();

        private SyncPointOwner owner;
        private SyncPointOwner.ReleaseFunc onReleased;
        private SyncPointOwner.ActiveListCheckFunc listChecker;

        private string id;
        private bool isLocked;

        /// <summary>
        /// Creates a new SyncPoint.
        /// </summary>
        public SyncPoint(SyncPointOwner owner, SyncPointOwner.ReleaseFunc onReleased, SyncPointOwner.ActiveListCheckFunc listChecker, string id, int ownerId)
        {
            this.owner = owner;
            this.onReleased = onReleased;
            this.listChecker = listChecker;
            this.id = id;

            this.isLocked = true;

            this.activeList.Add(ownerId);
        }

        /// <summary>
        /// Gets whether this syncpoint has not been released yet.
        /// </summary>
        public bool IsLocked { get { return isLocked; } }

        /// <summary>
        /// Gets the id that was supplied when the point was created.
        /// </summary>
        public string Id { get { return id; } }

        /// <summary>
        /// Gets the ids of the machines that have reached this syncpoint.
        /// </summary>
        public List<int> ActiveList { get { return activeList; } }

        /// <summary>
        /// Checks the syncpoint with the checker delegate.
        /// </summary>
        public bool CheckList()
        {
            if (listChecker == null)
                return false;

            return listChecker(activeList);
        }

        /// <summary>
        /// Sends the release message to this syncpoint. This is called by the syncpoint owner, and should not be called by anything else.
        /// </summary>
        public void SendRelease()
        {
            isLocked = false;

            if (onReleased != null)
                onReleased();
        }

        /// <summary>
        /// Add the specified id to the list of active instances at this syncpoint.
        /// </summary>
        public void AddToActive(int id)
        {
            if (!activeList.Contains(id))
                activeList.Add(id);
        }


        /// <summary>
        /// Sets up the syncpoint callbacks. Called if this sync point is requested again as an existing id.
        /// </summary>
        public void SetupDelegates(SyncPointOwner.ReleaseFunc func, SyncPointOwner.ActiveListCheckFunc listChecker)
        {
            this.onReleased = func;
            this.listChecker = listChecker;
        }

        /// <summary>
        /// Forces a recheck of this syncpoint.
        /// </summary>
        public void ForceRecheck()
        {
            this.owner.CheckSyncPoint(this);
        }
    }
}
