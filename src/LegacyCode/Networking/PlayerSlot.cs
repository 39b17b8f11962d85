/*
 * Holds one player slot's lock state and occupancy and decides whether a given buddy may take it.
 */
using MagickaServer.Client.Interfaces;
using MagickaServerUtil.Data;
using UnityEngine;

public class PlayerSlot : IPlayerSlot
{
	public bool IsOccupied { get; set; }
	public MagickaServerUtil.Data.SlotState State { get; private set; }
	public PlayerSlot(MagickaServerUtil.Data.SlotState lockState, bool startOccupied)
	{
		this.State = lockState;
		this.IsOccupied = startOccupied;
	}
	/// <summary>
	/// Occupied slots never match; an Open slot matches anyone, a Gentleman slot matches only the
	/// host's friends, and every other state is refused.
	/// </summary>
	public PlayerSlotMatch GetMatchStatus(IBuddy buddy)
	{
		if (this.IsOccupied)
		{
			return PlayerSlotMatch.NotAllowed;
		}
		MagickaServerUtil.Data.SlotState state = this.State;
		if (state == MagickaServerUtil.Data.SlotState.Open)
		{
			return PlayerSlotMatch.Allowed;
		}
		if (state != MagickaServerUtil.Data.SlotState.Gentleman)
		{
			return PlayerSlotMatch.NotAllowed;
		}
		bool isFriend = Services.LocalProfile.IsFriend(buddy);
		if (isFriend)
		{
			return PlayerSlotMatch.AllowedGentleman;
		}
		return PlayerSlotMatch.NotAllowed;
	}
	/// <summary>
	/// A state change is refused with an error log while the slot is occupied.
	/// </summary>
	public void SetState(MagickaServerUtil.Data.SlotState state)
	{
		if (this.IsOccupied)
		{
			UnityEngine.Debug.LogError("Can't change state when a buddy is assigned.");
			return;
		}
		this.State = state;
	}
}
