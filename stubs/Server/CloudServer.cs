// Server replacement for the app's web back end (the API methods the app calls as .../api/get?method=NAME,
// the files under files/, the time service). Replies are {"Code":..,"Message":..,"Data":..}: Code 100 for the
// lists the app reads, 200 for the actions it checks; ids and sizes are strings where the app reads .str.
// The licence/serial check (CheckSerial) is a licence server's job: this replacement always refuses it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace AacServer
{
	/// <summary>
	/// Runs a small HTTP back end on the loopback address: Start builds an ASP.NET Core app whose
	/// one handler, Handle, drops a leading /wim and serves /api/get, /time.php and files under
	/// /files/. For /api/get it reads the form, then, while holding a lock on the shared State,
	/// Call dispatches on the method query value, and state.json is rewritten after every call,
	/// failed ones included; AddUser and Publish take the same lock and save too. SaveFile writes
	/// uploads under dataDir/files, DeleteUnused removes one once no resource or message names its
	/// url, and FileOf gives null for any url that resolves outside files/.
	/// </summary>
	public class CloudServer : IDisposable
	{
		readonly WebApplication app;
		readonly string dataDir, stateFile;
		readonly State state;
		readonly Random random = new Random();
		static readonly JsonSerializerOptions json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>The address to give the app (env AAC_SERVER), e.g. http://127.0.0.1:5005.</summary>
		public string Url { get; private set; }
		/// <summary>Each user's cloud space in bytes (resources, accepted shares and messages).</summary>
		public long MaxSpace { get; set; } = 100L * 1024 * 1024;
		/// <summary>The time service's date; null: today.</summary>
		public DateTime? Today { get; set; }
		/// <summary>Prints one line per request to standard output.</summary>
		public bool LogRequests { get; set; }

		CloudServer(WebApplication app, string dataDir)
		{
			this.app = app;
			this.dataDir = dataDir;
			stateFile = Path.Combine(dataDir, "state.json");
			state = State.Load(stateFile);
		}

		/// <summary>Starts on 127.0.0.1 (port 0: a free one), keeping its state and files in dataDir.</summary>
		public static CloudServer Start(int port, string dataDir)
		{
			Directory.CreateDirectory(Path.Combine(dataDir, "files"));
			var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
			builder.Logging.ClearProviders();
			builder.WebHost.ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port));
			var server = new CloudServer(builder.Build(), Path.GetFullPath(dataDir));
			server.app.Run(server.Handle);
			server.app.StartAsync().GetAwaiter().GetResult();
			server.Url = server.app.Urls.First();
			return server;
		}

		/// <summary>Blocks until the program is told to stop (Ctrl+C, SIGTERM).</summary>
		public void WaitForShutdown()
		{
			app.WaitForShutdownAsync().GetAwaiter().GetResult();
		}

		public void Dispose()
		{
			app.StopAsync().GetAwaiter().GetResult();
		}

		/// <summary>Adds a user (the app has no call that creates one): returns the existing one of that login.</summary>
		public User AddUser(string login, string name, string onesignal = "")
		{
			lock (state)
			{
				var user = state.Users.FirstOrDefault(u => u.Login == login);
				if (user != null) return user;
				user = new User { Id = state.NextId++, Login = login, Name = name, Onesignal = onesignal ?? "" };
				const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
				do user.FriendKey = new string(Enumerable.Range(0, 8).Select(_ => chars[random.Next(chars.Length)]).ToArray());
				while (state.Users.Any(u => u.FriendKey == user.FriendKey));
				state.Users.Add(user);
				state.Save(stateFile);
				return user;
			}
		}

		/// <summary>Puts a resource into a category of the global catalogue.</summary>
		public void Publish(string category, int resourceId)
		{
			lock (state)
			{
				var c = state.Catalogue.FirstOrDefault(x => x.Name == category);
				if (c == null) state.Catalogue.Add(c = new Category { Name = category });
				if (!c.Resources.Contains(resourceId)) c.Resources.Add(resourceId);
				state.Save(stateFile);
			}
		}

		/// <summary>The resources a user owns (for the operator and the tests).</summary>
		public List<Resource> ResourcesOf(int userId)
		{
			lock (state) return state.Resources.Where(r => r.Owner == userId).ToList();
		}

		async Task Handle(HttpContext ctx)
		{
			string path = ctx.Request.Path.Value ?? "/";
			if (path.StartsWith("/wim/", StringComparison.Ordinal)) path = path.Substring(4);
			if (LogRequests) Console.WriteLine("[server] " + ctx.Request.Method + " " + path + ctx.Request.QueryString);
			if (path == "/api/get")
			{
				IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
				JsonObject reply;
				lock (state)
				{
					reply = Call(ctx.Request.Query["method"].ToString(), form);
					state.Save(stateFile);
				}
				ctx.Response.ContentType = "application/json; charset=utf-8";
				await ctx.Response.WriteAsync(reply.ToJsonString(json));
			}
			else if (path == "/time.php")
			{
				await ctx.Response.WriteAsync((Today ?? DateTime.Now).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
			}
			else if (path.StartsWith("/files/", StringComparison.Ordinal) && FileOf(path.Substring(1)) is string file && File.Exists(file))
			{
				ctx.Response.ContentType = "application/octet-stream";
				await ctx.Response.SendFileAsync(file);
			}
			else
			{
				ctx.Response.StatusCode = 404;
			}
		}

		/// <summary>The local file of a files/... url; null outside files/.</summary>
		string FileOf(string url)
		{
			string root = Path.Combine(dataDir, "files") + Path.DirectorySeparatorChar;
			string full = Path.GetFullPath(Path.Combine(dataDir, Uri.UnescapeDataString(url)));
			return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
		}

		static JsonObject Reply(int code, string message, JsonNode data = null)
		{
			return new JsonObject { ["Code"] = code, ["Message"] = message, ["Data"] = data };
		}

		static int Int(IFormCollection f, string name)
		{
			int v;
			return int.TryParse(f[name].ToString(), out v) ? v : -1;
		}

		JsonObject Call(string method, IFormCollection f)
		{
			switch (method)
			{
				case "CheckSerial": return Reply(403, "Klucz produktu nie został przyjęty.");
				case "GetMyInfo": return GetMyInfo(f["login"].ToString());
				case "GetResources": return Reply(100, "OK", new JsonArray(state.Catalogue.Select(c => (JsonNode)new JsonObject
				{
					["name"] = c.Name,
					["resources"] = new JsonArray(c.Resources.Select(state.ResourceById).Where(r => r != null).Select(ResourceJson).ToArray())
				}).ToArray()));
				case "GetCloudStatus": return CloudStatus(Int(f, "id"));
				case "AcceptAsMine": return AcceptAsMine(Int(f, "resourceID"), Int(f, "userID"));
				case "GetMyResources": return List(state.Resources.Where(r => r.Owner == Int(f, "id")));
				case "AddSingleResource":
				case "AddComplexResource": return AddResource(f);
				case "DeleteResource": return DeleteResource(Int(f, "resourceID"), Int(f, "userID"));
				case "ShareResource": return ShareResource(Int(f, "rID"), f["users[]"]);
				case "GetSharedWithMeNoAccepted": return Shared(Int(f, "id"), false);
				case "GetSharedWithMe": return Shared(Int(f, "id"), true);
				case "AcceptShared":
				case "DeclineShared":
					{
						var share = state.Shares.FirstOrDefault(s => s.ResourceId == Int(f, "resourceID") && s.UserId == Int(f, "userID"));
						if (share == null) return Reply(404, "Nie ma takiego udostępnienia.");
						if (method == "AcceptShared") share.Accepted = true; else state.Shares.Remove(share);
						return Reply(200, "OK");
					}
				case "GetMyFriends":
					{
						var user = state.UserById(Int(f, "cid"));
						if (user == null) return Reply(404, "Nie znaleziono użytkownika.", new JsonArray());
						return Reply(100, "OK", new JsonArray(user.Friends.Select(state.UserById).Where(u => u != null).Select(u => (JsonNode)new JsonObject
						{
							["id"] = u.Id.ToString(), ["name"] = u.Name, ["avatar"] = u.Avatar, ["onesignal"] = u.Onesignal
						}).ToArray()));
					}
				case "AddFriend": return AddFriend(f["client_key"].ToString().Trim(), Int(f, "cid"));
				case "DeleteFriend":
					{
						User a = state.UserById(Int(f, "cid1")), b = state.UserById(Int(f, "cid2"));
						if (a == null || b == null || !b.Friends.Contains(a.Id)) return Reply(404, "Nie ma takiego kontaktu.");
						a.Friends.Remove(b.Id);
						b.Friends.Remove(a.Id);
						return Reply(200, "OK");
					}
				case "ChangeName":
				case "AddAvatar": return ChangeUser(method, f);
				case "GetAllClients": return Reply(100, "OK", new JsonArray(state.Users.Where(u => u.Id != Int(f, "id"))
					.Select(u => (JsonNode)new JsonObject { ["id"] = u.Id.ToString(), ["name"] = u.Name }).ToArray()));
				case "AddMessage": return AddMessage(f);
				case "GetMyConversations": return Conversations(Int(f, "id"));
				case "GetMessagesFromConversation":
					{
						int a = Int(f, "from"), b = Int(f, "to"), range = Int(f, "range"), counter = Math.Max(0, Int(f, "counter"));
						var list = state.Messages.Where(m => (m.From == a && m.To == b) || (m.From == b && m.To == a))
							.OrderByDescending(m => m.Id).Skip(counter).Take(range < 0 ? int.MaxValue : range);
						return Reply(100, "OK", new JsonArray(list.Select(MessageJson).ToArray()));
					}
				case "CheckForNewMessage":
					{
						int user = Int(f, "user"), last = Int(f, "last_message");
						return Reply(100, "OK", new JsonArray(state.Messages.Where(m => m.To == user && m.Id > last).OrderBy(m => m.Id)
							.Select(m => (JsonNode)new JsonObject { ["id"] = m.Id.ToString(), ["from_user"] = m.From.ToString() }).ToArray()));
					}
				case "ForceDeleteMessage":
					{
						var message = state.Messages.FirstOrDefault(m => m.Id == Int(f, "id"));
						if (message == null) return Reply(404, "Nie ma takiej wiadomości.");
						state.Messages.Remove(message);
						DeleteUnused(message.SentenceFile);
						return Reply(200, "OK");
					}
				case "Statistics":
					File.AppendAllText(Path.Combine(dataDir, "statistics.log"), f["statistics"].ToString() + "\n");
					return Reply(100, "OK");
				default: return Reply(404, "Nieznana metoda: " + method);
			}
		}

		JsonObject GetMyInfo(string login)
		{
			var user = state.Users.FirstOrDefault(u => string.Equals(u.Login, login.Trim(), StringComparison.OrdinalIgnoreCase));
			if (user == null) return Reply(404, "Nie znaleziono użytkownika " + login + ".");
			return Reply(200, "OK", new JsonObject { ["id"] = user.Id.ToString(), ["name"] = user.Name, ["friend_key"] = user.FriendKey });
		}

		long MessagesSpace(int user) => state.Messages.Where(m => m.From == user).Sum(m => m.Size);

		long UsedSpace(int user)
		{
			return state.Resources.Where(r => r.Owner == user).Sum(r => r.Size)
				+ state.Shares.Where(s => s.UserId == user && s.Accepted).Select(s => state.ResourceById(s.ResourceId)).Where(r => r != null).Sum(r => r.Size)
				+ MessagesSpace(user);
		}

		JsonObject CloudStatus(int id)
		{
			if (state.UserById(id) == null) return Reply(404, "Nie znaleziono użytkownika.");
			return Reply(100, "OK", new JsonObject
			{
				["maxSpace"] = MaxSpace.ToString(), ["space"] = UsedSpace(id).ToString(), ["messages_space"] = MessagesSpace(id).ToString()
			});
		}

		static JsonNode ResourceJson(Resource r)
		{
			return new JsonObject
			{
				["id"] = r.Id.ToString(), ["name"] = r.Name, ["description"] = r.Description, ["icon"] = "", ["splash"] = "",
				["type"] = r.Type, ["price"] = "0", ["hash"] = "", ["size"] = r.Size.ToString(),
				["grade"] = new JsonObject { ["count"] = "0", ["sum"] = "0" },
				["files"] = new JsonArray(r.Files.Select(x => (JsonNode)new JsonObject { ["id"] = x.Id, ["type"] = x.Type, ["name"] = x.Name, ["url"] = x.Url }).ToArray())
			};
		}

		JsonObject List(IEnumerable<Resource> resources)
		{
			return Reply(100, "OK", new JsonArray(resources.Select(ResourceJson).ToArray()));
		}

		JsonObject Shared(int user, bool accepted)
		{
			return List(state.Shares.Where(s => s.UserId == user && s.Accepted == accepted).Select(s => state.ResourceById(s.ResourceId)).Where(r => r != null));
		}

		JsonObject AcceptAsMine(int resourceId, int userId)
		{
			var r = state.ResourceById(resourceId);
			if (r == null || state.UserById(userId) == null || !state.Catalogue.Any(c => c.Resources.Contains(resourceId)))
				return Reply(404, "Nie ma takiego zasobu.");
			if (UsedSpace(userId) + r.Size > MaxSpace) return Reply(-1, "Brak wolnego miejsca w chmurze.");
			// The copy shares the catalogue item's files.
			state.Resources.Add(new Resource { Id = state.NextId++, Owner = userId, Name = r.Name, Description = r.Description, Type = r.Type, Size = r.Size, Files = r.Files.ToList() });
			return Reply(200, "OK");
		}

		string SaveFile(string folder, int id, string extension, IFormFile file)
		{
			string url = "files/" + folder + "/" + id + extension;
			string local = FileOf(url);
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			using (var stream = File.Create(local)) file.CopyTo(stream);
			return url;
		}

		JsonObject AddResource(IFormCollection f)
		{
			var user = state.UserById(Int(f, "id"));
			if (user == null) return Reply(404, "Nie znaleziono użytkownika.");
			long size;
			long.TryParse(f["resourceSize"].ToString(), out size);
			var r = new Resource { Id = state.NextId++, Owner = user.Id, Name = f["name"], Description = f["description"], Type = f["type"], Size = size };
			// AddSingleResource: resource, fileName, fileType; AddComplexResource: files[i][resource], files[i][fileName], files[i][fileType].
			for (int i = -1; ; i++)
			{
				string prefix = i < 0 ? "" : "files[" + i + "][";
				string suffix = i < 0 ? "" : "]";
				IFormFile file = f.Files[prefix + "resource" + suffix];
				if (file == null)
				{
					if (i < 0) continue;
					break;
				}
				int fileId = state.NextId++;
				int type;
				int.TryParse(f[prefix + "fileType" + suffix].ToString(), out type);
				r.Files.Add(new StoredFile { Id = fileId, Type = type, Name = f[prefix + "fileName" + suffix], Url = SaveFile("resources/" + r.Id, fileId, ".dat", file) });
			}
			state.Resources.Add(r);
			return Reply(200, "OK", new JsonObject { ["id"] = r.Id.ToString() });
		}

		/// <summary>Deletes a stored file that no resource or message names any more.</summary>
		void DeleteUnused(string url)
		{
			if (string.IsNullOrEmpty(url) || state.Resources.Any(r => r.Files.Any(x => x.Url == url)) || state.Messages.Any(m => m.SentenceFile == url))
				return;
			string local = FileOf(url);
			if (local != null && File.Exists(local)) File.Delete(local);
		}

		JsonObject DeleteResource(int resourceId, int userId)
		{
			var r = state.ResourceById(resourceId);
			if (r == null || r.Owner != userId) return Reply(404, "Nie ma takiego zasobu.");
			state.Resources.Remove(r);
			state.Shares.RemoveAll(s => s.ResourceId == resourceId);
			foreach (var c in state.Catalogue) c.Resources.Remove(resourceId);
			foreach (var x in r.Files) DeleteUnused(x.Url);
			return Reply(200, "OK");
		}

		JsonObject ShareResource(int resourceId, IEnumerable<string> users)
		{
			if (state.ResourceById(resourceId) == null) return Reply(404, "Nie ma takiego zasobu.");
			foreach (string u in users)
			{
				int id;
				if (int.TryParse(u, out id) && state.UserById(id) != null && !state.Shares.Any(s => s.ResourceId == resourceId && s.UserId == id))
					state.Shares.Add(new Share { ResourceId = resourceId, UserId = id });
			}
			return Reply(200, "OK");
		}

		JsonObject AddFriend(string key, int cid)
		{
			var me = state.UserById(cid);
			var friend = state.Users.FirstOrDefault(u => u.FriendKey == key);
			if (me == null || friend == null) return Reply(404, "Nie znaleziono użytkownika o podanym kluczu.");
			if (friend == me) return Reply(400, "To jest Twój własny klucz.");
			if (me.Friends.Contains(friend.Id)) return Reply(409, "Ten użytkownik jest już Twoim przyjacielem.");
			me.Friends.Add(friend.Id);
			friend.Friends.Add(me.Id);
			var data = new JsonObject { ["id"] = friend.Id.ToString(), ["name"] = friend.Name };
			if (!string.IsNullOrEmpty(friend.Onesignal)) data["onesignal"] = friend.Onesignal;
			return Reply(200, "OK", data);
		}

		JsonObject ChangeUser(string method, IFormCollection f)
		{
			var user = state.UserById(Int(f, "id"));
			if (user == null) return Reply(404, "Nie znaleziono użytkownika.");
			if (method == "ChangeName") user.Name = f["name"];
			else if (f.Files["photo"] != null) user.Avatar = Path.GetFileName(SaveFile("contacts", user.Id, ".png", f.Files["photo"]));
			return Reply(200, "OK");
		}

		JsonObject AddMessage(IFormCollection f)
		{
			// The messenger sends from_user and to_user[]; View_SendMessage sends id and to_user.
			int from = f.ContainsKey("from_user") ? Int(f, "from_user") : Int(f, "id");
			var to = f["to_user[]"].Concat(f["to_user"]).Select(s => { int v; return int.TryParse(s, out v) ? state.UserById(v) : null; }).Where(u => u != null).ToList();
			if (state.UserById(from) == null || to.Count == 0) return Reply(404, "Nie znaleziono użytkownika.");
			IFormFile file = f.Files["file"];
			long size = Encoding.UTF8.GetByteCount(f["title"].ToString() + f["content"].ToString()) + (file != null ? file.Length : 0);
			if (UsedSpace(from) + size * to.Count > MaxSpace) return Reply(-1, "Brak wolnego miejsca w chmurze.");
			var resources = f["resources[]"].Select(s => { int v; return int.TryParse(s, out v) ? v : -1; }).Where(v => state.ResourceById(v) != null).ToList();
			string sentence = "";
			foreach (var user in to)
			{
				var m = new Message
				{
					Id = state.NextId++, From = from, To = user.Id, Title = f["title"], Content = f["content"], Size = size, Resources = resources,
					Date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
				};
				if (file != null && sentence == "") sentence = SaveFile("messages", m.Id, ".jpg", file);
				m.SentenceFile = sentence;
				state.Messages.Add(m);
			}
			return Reply(200, "OK");
		}

		JsonNode MessageJson(Message m)
		{
			var from = state.UserById(m.From);
			return new JsonObject
			{
				["id"] = m.Id.ToString(), ["title"] = m.Title, ["content"] = m.Content, ["date"] = m.Date,
				["from_user"] = from != null ? from.Name : "", ["from_user_id"] = m.From.ToString(), ["sentenceFile"] = m.SentenceFile,
				["resources"] = new JsonArray(m.Resources.Select(state.ResourceById).Where(r => r != null).Select(ResourceJson).ToArray())
			};
		}

		JsonObject Conversations(int id)
		{
			var partners = state.Messages.Where(m => m.From == id || m.To == id).OrderByDescending(m => m.Id)
				.GroupBy(m => m.From == id ? m.To : m.From).Select(g => new { user = state.UserById(g.Key), count = g.Count() }).Where(p => p.user != null);
			return Reply(100, "OK", new JsonArray(partners.Select(p => (JsonNode)new JsonObject
			{
				["id"] = p.user.Id.ToString(), ["client"] = p.user.Name, ["counter"] = p.count.ToString(), ["avatar"] = p.user.Avatar, ["onesignal"] = p.user.Onesignal
			}).ToArray()));
		}
	}
}
