// Stand-in for the game's own Facebook friends server, as FacebookIntegration calls it (form posts):
// /register/ (facebookId, paradoxId) keeps the Facebook id of a game account; /access/ (facebookIds[i])
// answers "facebookId,accountId" for each given id that belongs to a game account, separated by spaces.
// Registrations are kept in a file under the data folder, beside the game server's accounts. The Facebook
// users who registered from their own games are given by e-mail of their game account (RegisteredElsewhere).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Web;
using MagickaServer.Client.Implementation;
using UnityEngine;

namespace WebServers
{
	public sealed class FacebookServer : LocalWebServer
	{
		readonly Dictionary<string, string> emails = new Dictionary<string, string>();

		/// A Facebook user who registered the game account with this e-mail from their own game (before Start).
		public void RegisteredElsewhere(string facebookId, string email)
		{
			emails[facebookId] = email;
		}

		protected override string ContentType { get { return "text/plain; charset=utf-8"; } }

		static string File { get { return Path.Combine(Application.persistentDataPath, "FacebookServer", "registered.txt"); } }

		protected override string Answer(HttpListenerRequest request, string body)
		{
			NameValueCollection form = HttpUtility.ParseQueryString(body);
			Dictionary<string, string> registered = Load();
			switch (request.Url.AbsolutePath)
			{
				case "/register/":
					string facebookId = form["facebookId"];
					Guid account;
					ulong number;
					if (!ulong.TryParse(facebookId, out number) || !Guid.TryParse(form["paradoxId"], out account) || account == Guid.Empty)
						return "Error: a Facebook id and an account id are needed";
					registered[facebookId] = account.ToString();
					Directory.CreateDirectory(Path.GetDirectoryName(File));
					List<string> lines = new List<string>();
					foreach (KeyValuePair<string, string> pair in registered)
						lines.Add(pair.Key + "," + pair.Value);
					System.IO.File.WriteAllLines(File, lines);
					return "OK";
				case "/access/":
					List<string> found = new List<string>();
					for (int i = 0; form["facebookIds[" + i + "]"] != null; i++)
					{
						string id = form["facebookIds[" + i + "]"], owner;
						if (registered.TryGetValue(id, out owner) || (owner = AccountOf(id)) != null)
							found.Add(id + "," + owner);
					}
					return string.Join(" ", found.ToArray());
			}
			return null;
		}

		static Dictionary<string, string> Load()
		{
			Dictionary<string, string> registered = new Dictionary<string, string>();
			if (System.IO.File.Exists(File))
			{
				foreach (string line in System.IO.File.ReadAllLines(File))
				{
					string[] parts = line.Split(',');
					if (parts.Length == 2)
						registered[parts[0]] = parts[1];
				}
			}
			return registered;
		}

		// The id of the game account registered elsewhere for the Facebook user, if that account exists.
		string AccountOf(string facebookId)
		{
			string email;
			if (!emails.TryGetValue(facebookId, out email))
				return null;
			StoredAccount account = StoredAccount.Find(StoredAccount.LoadAll(), email);
			return account == null ? null : account.Id.Id.ToString();
		}
	}
}
