// Stand-in for the game server's client library: the connection to the server (in this process) and the account.
// The server keeps its accounts, cloud profiles, statistics and mails in files under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MagickaServer.Client.Interfaces;
using MagickaServerUtil;
using MagickaServerUtil.Data;
using UnityEngine;

namespace MagickaServer.Client.Implementation
{
	// The server's storage: one folder under persistentDataPath.
	static class ServerFiles
	{
		public static string Path(string name)
		{
			string dir = System.IO.Path.Combine(Application.persistentDataPath, "MagickaServer");
			Directory.CreateDirectory(dir);
			return System.IO.Path.Combine(dir, name);
		}

		public static void WriteMail(string to, string subject, string body)
		{
			string file = Path("mail-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fffffff") + ".txt");
			File.WriteAllText(file, "To: " + to + "\nSubject: " + subject + "\n\n" + body);
		}
	}

	// An account as the server stores it: e-mail, id, password hash, nick. One line each in accounts.txt.
	sealed class StoredAccount
	{
		public string Email;
		public AccountId Id;
		public string PasswordHash;
		public string Nick;

		static string File { get { return ServerFiles.Path("accounts.txt"); } }

		public static string Hash(string email, string password)
		{
			using (SHA256 sha = SHA256.Create())
				return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant() + ":" + password)));
		}

		public static List<StoredAccount> LoadAll()
		{
			List<StoredAccount> all = new List<StoredAccount>();
			if (!System.IO.File.Exists(File))
				return all;
			foreach (string line in System.IO.File.ReadAllLines(File))
			{
				string[] parts = line.Split('\t');
				if (parts.Length == 4)
					all.Add(new StoredAccount { Email = parts[0], Id = new AccountId(new Guid(parts[1])), PasswordHash = parts[2], Nick = parts[3] });
			}
			return all;
		}

		public static void SaveAll(List<StoredAccount> all)
		{
			List<string> lines = new List<string>();
			foreach (StoredAccount a in all)
				lines.Add(a.Email + "\t" + a.Id.Id + "\t" + a.PasswordHash + "\t" + (a.Nick ?? "").Replace('\t', ' ').Replace('\n', ' '));
			System.IO.File.WriteAllLines(File, lines);
		}

		public static StoredAccount Find(List<StoredAccount> all, string email)
		{
			return all.Find(a => string.Equals(a.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
		}
	}

	public sealed class Peer : IMagickaPeer
	{
		readonly ILog log;
		readonly List<Action> answers = new List<Action>();

		internal Peer(ILog log)
		{
			this.log = log;
			ServerAddress = Network.Setting("IMAGICKA_SERVER", Network.LocalAddress + ":4530");
		}

		public string ServerAddress { get; set; }

		internal Account Account { get; set; }

		// The server runs in this process, reachable only when the server address names this machine.
		internal bool Reachable
		{
			get
			{
				string host = ServerAddress ?? "";
				int colon = host.LastIndexOf(':');
				if (colon > 0 && host.IndexOf(':') == colon)
					host = host.Substring(0, colon);
				return Network.IsLocalAddress(host.Trim('[', ']'));
			}
		}

		// Answers from the server arrive on the next tick.
		internal void Answer(Action answer) { answers.Add(answer); }

		public void Tick()
		{
			if (answers.Count == 0)
				return;
			Action[] due = answers.ToArray();
			answers.Clear();
			foreach (Action answer in due)
				answer();
		}

		public void Shutdown()
		{
			answers.Clear();
			if (Account != null && Account.LoggedIn)
				Account.Logout();
		}

		public void DebugEmail(string message, string addMail)
		{
			if (!Reachable)
			{
				log.LogWarning("Debug mail not sent: server not reachable at " + ServerAddress);
				return;
			}
			ServerFiles.WriteMail(string.IsNullOrEmpty(addMail) ? "debug" : "debug, " + addMail, "Debug log", message);
		}

		public void SendStatistics(string data)
		{
			if (!Reachable)
			{
				log.LogWarning("Statistics not sent: server not reachable at " + ServerAddress);
				return;
			}
			File.AppendAllText(ServerFiles.Path("statistics.log"), data + "\n");
		}

		// The cloud profile of the logged-in account.
		public void StoreCloudProfile(string data, Action<bool> onDone)
		{
			AccountId id = LoggedInId;
			Answer(delegate
			{
				if (id == AccountId.Invalid)
				{
					onDone(false);
					return;
				}
				File.WriteAllText(ServerFiles.Path("cloud-" + id + ".txt"), data ?? "");
				onDone(true);
			});
		}

		public void LoadCloudProfile(Action<bool, string> onDone)
		{
			AccountId id = LoggedInId;
			Answer(delegate
			{
				if (id == AccountId.Invalid)
				{
					onDone(false, null);
					return;
				}
				string file = ServerFiles.Path("cloud-" + id + ".txt");
				onDone(true, File.Exists(file) ? File.ReadAllText(file) : null);
			});
		}

		AccountId LoggedInId
		{
			get { return Reachable && Account != null && Account.LoggedIn ? Account.BuddyId : AccountId.Invalid; }
		}
	}

	public sealed class Account : IAccount
	{
		readonly Peer peer;
		int request;

		internal Account(Peer peer)
		{
			this.peer = peer;
			peer.Account = this;
			BuddyId = AccountId.Invalid;
		}

		public AccountStatus Status { get; private set; }
		public Result Result { get; private set; }
		public Error Error { get; private set; }
		public bool LoggedIn { get; private set; }
		public AccountId BuddyId { get; private set; }
		internal string Nick { get; private set; }

		// Only this version of the game talks to this server.
		public bool NewVersionExists { get { return false; } }

		public void Login(string email, string password, string nick, Region region)
		{
			Request(delegate
			{
				List<StoredAccount> all = StoredAccount.LoadAll();
				StoredAccount found = StoredAccount.Find(all, email);
				if (found == null || found.PasswordHash != StoredAccount.Hash(found.Email, password))
				{
					Fail(Error.BadAccountLogin);
					return;
				}
				if (!string.IsNullOrEmpty(nick) && nick != found.Nick)
				{
					found.Nick = nick;
					StoredAccount.SaveAll(all);
				}
				Succeed(found);
			});
		}

		public void Register(string email, string password, string nick, Region region)
		{
			Request(delegate
			{
				List<StoredAccount> all = StoredAccount.LoadAll();
				if (StoredAccount.Find(all, email) != null)
				{
					Fail(Error.OperationFailed);
					return;
				}
				StoredAccount created = new StoredAccount { Email = email.Trim(), Id = new AccountId(Guid.NewGuid()), Nick = nick ?? "" };
				created.PasswordHash = StoredAccount.Hash(created.Email, password);
				all.Add(created);
				StoredAccount.SaveAll(all);
				Succeed(created);
			});
		}

		// Mails a password reset to the account's address; an unknown address fails with BadAccountLogin.
		public void ResetPassword(string email)
		{
			Request(delegate
			{
				StoredAccount found = StoredAccount.Find(StoredAccount.LoadAll(), email);
				if (found == null)
				{
					Fail(Error.BadAccountLogin);
					return;
				}
				ServerFiles.WriteMail(found.Email, "Password reset", "A password reset was requested for " + found.Email + ".");
				Result = Result.Success;
				Status = AccountStatus.Done;
			});
		}

		public void ChangeNick(string nick)
		{
			Nick = nick;
			if (!LoggedIn || !peer.Reachable)
				return;
			List<StoredAccount> all = StoredAccount.LoadAll();
			StoredAccount found = all.Find(a => a.Id == BuddyId);
			if (found != null)
			{
				found.Nick = nick;
				StoredAccount.SaveAll(all);
			}
		}

		public void Abort()
		{
			request++;
			if (Status == AccountStatus.Requesting)
				Result = Result.Abort;
			Status = AccountStatus.Available;
		}

		public void Logout()
		{
			Abort();
			LoggedIn = false;
			BuddyId = AccountId.Invalid;
		}

		public void Tick() { }

		void Request(Action work)
		{
			int id = ++request;
			Status = AccountStatus.Requesting;
			peer.Answer(delegate
			{
				if (id != request)
					return;
				if (!peer.Reachable)
					Fail(Error.ConnectionTimedOut);
				else
					work();
			});
		}

		void Succeed(StoredAccount account)
		{
			LoggedIn = true;
			BuddyId = account.Id;
			Nick = account.Nick;
			Result = Result.Success;
			Status = AccountStatus.Done;
		}

		void Fail(Error error)
		{
			Error = error;
			Result = Result.Error;
			Status = AccountStatus.Done;
		}
	}
}
