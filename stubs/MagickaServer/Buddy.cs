// Stand-in for the game server's client library: a buddy (an account seen by others: id, nick, Facebook flags).
using System;
using System.Collections.Generic;
using System.IO;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;

namespace MagickaServer.Client.Implementation
{
	public class Buddy : IBuddy
	{
		sealed class IdComparer : IEqualityComparer<IBuddy>
		{
			public bool Equals(IBuddy x, IBuddy y) { return ReferenceEquals(x, y) || (x != null && y != null && x.Id == y.Id); }
			public int GetHashCode(IBuddy obj) { return obj.Id.GetHashCode(); }
		}

		public static readonly IEqualityComparer<IBuddy> Comparer = new IdComparer();

		Buddy(AccountId id, string nick, bool facebookFriend, bool isNew)
		{
			Id = id;
			Nick = nick;
			FacebookFriend = facebookFriend;
			IsNew = isNew;
		}

		public AccountId Id { get; private set; }
		public string Nick { get; set; }
		public bool FacebookFriend { get; private set; }
		public bool IsNew { get; private set; }

		// The game this buddy hosts or plays in, as the matchmaking knows it.
		public IMagickaHostData Host { get { return hostOverride ?? Matchmaking.FindGameOf(Id); } }
		internal IMagickaHostData hostOverride;

		public static IBuddy CreateBuddy(AccountId id, string nick, bool facebookFriend, bool isNew, ILog log)
		{
			return new Buddy(id, nick ?? string.Empty, facebookFriend, isNew);
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write(Id.Id.ToByteArray());
			writer.Write(Nick ?? string.Empty);
			writer.Write(FacebookFriend);
			writer.Write(IsNew);
		}

		public static IBuddy Deserialize(BinaryReader reader)
		{
			AccountId id = new AccountId(new Guid(reader.ReadBytes(16)));
			string nick = reader.ReadString();
			bool facebookFriend = reader.ReadBoolean();
			return new Buddy(id, nick, facebookFriend, reader.ReadBoolean());
		}

		public override bool Equals(object obj) { IBuddy other = obj as IBuddy; return other != null && other.Id == Id; }
		public override int GetHashCode() { return Id.GetHashCode(); }
		public override string ToString() { return Nick + " (" + Id + ")"; }
	}
}
