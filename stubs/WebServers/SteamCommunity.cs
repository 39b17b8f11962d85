// Stand-in for the Steam community site's profile pages as XML (/profiles/<steamid64>/?xml=1), which the
// game's leaderboards ask for each entry's player name: the users are those of the Steam stand-in.
using System.Net;
using System.Security;
using ManagedSteam;

namespace WebServers
{
	public sealed class SteamCommunity : LocalWebServer
	{
		protected override string ContentType { get { return "text/xml; charset=utf-8"; } }

		protected override string Answer(HttpListenerRequest request, string body)
		{
			string[] parts = request.Url.AbsolutePath.Trim('/').Split('/');
			if (parts.Length != 2 || parts[0] != "profiles" || request.QueryString["xml"] != "1")
				return null;
			Steam steam = Steam.Running;
			if (steam == null || steam.User.GetSteamID().ToString() != parts[1])
				return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><response><error>The specified profile could not be found.</error></response>";
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><profile><steamID64>" + parts[1] + "</steamID64><steamID>"
				+ SecurityElement.Escape(steam.User.Name) + "</steamID></profile>";
		}
	}
}
