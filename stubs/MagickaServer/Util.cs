// Stand-in for the game server's shared library (MagickaServerUtil): error codes, regions, account ids, slot and room states, languages.
using System;

namespace MagickaServerUtil
{
	public enum Error : short
	{
		BadResponse = 1, ConnectionTimedOut = 2, GameVersion = 3, ServerIsFull = 4, OperationFailed = 5,
		ClientVersionMismatch = 6, WrongPacket = 7, Timeout = 8, UserBanned = 9, Disconnected = 10, Disconnect = 10,
		UnhandledException = 11, ExpectedPlayerSlot = 12, LobbyLeave = 13, ClientDisconnect = 14, ClientDisconnected = 14,
		YouHaveBeenKicked = 15, BadAuthTicket = 16, BadAccountLogin = 16, AccountNotLoggedInToWAM = 17, NotLogged = 17,
		AccountLoggedOut = 17, AccountDeactivated = 18, SerwerAbort = 19, SerwerTimeout = 20, ConnectionFailed = 21,
		Exception = 22
	}

	public enum Region { International = 0 }

	public struct AccountId
	{
		readonly Guid id;

		public AccountId(Guid id) { this.id = id; }

		public static readonly AccountId Invalid = new AccountId(Guid.Empty);

		public Guid Id { get { return id; } }

		public static bool operator ==(AccountId a, AccountId b) { return a.id == b.id; }
		public static bool operator !=(AccountId a, AccountId b) { return a.id != b.id; }
		public override bool Equals(object obj) { return obj is AccountId && ((AccountId)obj).id == id; }
		public override int GetHashCode() { return id.GetHashCode(); }
		public override string ToString() { return id.ToString(); }
	}
}

namespace MagickaServerUtil.Data
{
	public enum Language { UKEnglish = 0, French = 1, German = 2, Spanish = 3, LatamSpanish = 4, Russian = 5 }

	public enum SlotState { Open = 0, Friend = 1, Gentleman = 1, Closed = 2, Failing = 3, Reserved = 4 }

	public enum RoomState { LOADING = 0, MAIN_MENU = 1, MAP = 2, LEVEL = 3, MP = 4 }
}
