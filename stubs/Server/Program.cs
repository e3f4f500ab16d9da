// Server replacement for the app's web back end: the program. Options:
//   --port N                  port on 127.0.0.1 (default 5005; 0: a free one)
//   --data DIR                the server's own folder: state.json and files/ (default ./server-data)
//   --user LOGIN[:NAME[:PUSHID]]  a user (repeatable; the app has no call that creates users)
//   --publish CATEGORY=ID     puts resource ID into a category of the global catalogue (repeatable)
//   --quota BYTES             each user's cloud space (default 100 MB)
//   --date dd/MM/yyyy         the date the time service answers (default today)
using System;
using System.Globalization;

namespace AacServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 5005;
			string data = "server-data";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--port") port = int.Parse(args[i + 1]);
				else if (args[i] == "--data") data = args[i + 1];
			}
			using (CloudServer server = CloudServer.Start(port, data))
			{
				server.LogRequests = true;
				for (int i = 0; i + 1 < args.Length; i += 2)
				{
					string value = args[i + 1];
					switch (args[i])
					{
						case "--port":
						case "--data": break;
						case "--user":
							string[] parts = value.Split(':');
							User user = server.AddUser(parts[0], parts.Length > 1 ? parts[1] : parts[0], parts.Length > 2 ? parts[2] : "");
							Console.WriteLine("[server] user " + user.Login + ": id " + user.Id + ", friend key " + user.FriendKey);
							break;
						case "--publish":
							int eq = value.LastIndexOf('=');
							server.Publish(value.Substring(0, eq), int.Parse(value.Substring(eq + 1)));
							break;
						case "--quota": server.MaxSpace = long.Parse(value); break;
						case "--date": server.Today = DateTime.ParseExact(value, "dd/MM/yyyy", CultureInfo.InvariantCulture); break;
						default:
							Console.Error.WriteLine("unknown option " + args[i]);
							return 2;
					}
				}
				Console.WriteLine("[server] listening on " + server.Url);
				server.WaitForShutdown();
			}
			return 0;
		}
	}
}
