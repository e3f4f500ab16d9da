// Server replacement for the app's web back end: what the server keeps (users, friends, resources, shares,
// messages, the global catalogue), held in memory and written to <data>/state.json after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace AacServer
{
	public class User
	{
		public int Id { get; set; }
		public string Login { get; set; }
		public string Name { get; set; }
		public string FriendKey { get; set; }
		/// <summary>The push id of the user's device; none is known unless the operator sets one.</summary>
		public string Onesignal { get; set; } = "";
		/// <summary>File name under files/contacts/, empty without an avatar.</summary>
		public string Avatar { get; set; } = "";
		public List<int> Friends { get; set; } = new List<int>();
	}

	public class StoredFile
	{
		public int Id { get; set; }
		public int Type { get; set; }
		public string Name { get; set; }
		/// <summary>Relative to the server's root, e.g. files/resources/12/13.dat.</summary>
		public string Url { get; set; }
	}

	public class Resource
	{
		public int Id { get; set; }
		public int Owner { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Type { get; set; }
		public long Size { get; set; }
		public List<StoredFile> Files { get; set; } = new List<StoredFile>();
	}

	public class Share
	{
		public int ResourceId { get; set; }
		public int UserId { get; set; }
		public bool Accepted { get; set; }
	}

	public class Message
	{
		public int Id { get; set; }
		public int From { get; set; }
		public int To { get; set; }
		public string Title { get; set; }
		public string Content { get; set; }
		public string Date { get; set; }
		public string SentenceFile { get; set; } = "";
		public long Size { get; set; }
		public List<int> Resources { get; set; } = new List<int>();
	}

	public class Category
	{
		public string Name { get; set; }
		public List<int> Resources { get; set; } = new List<int>();
	}

	public class State
	{
		public int NextId { get; set; } = 1;
		public List<User> Users { get; set; } = new List<User>();
		public List<Resource> Resources { get; set; } = new List<Resource>();
		public List<Share> Shares { get; set; } = new List<Share>();
		public List<Message> Messages { get; set; } = new List<Message>();
		/// <summary>The global catalogue: categories of published resources (filled by the operator).</summary>
		public List<Category> Catalogue { get; set; } = new List<Category>();

		static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };

		public static State Load(string file)
		{
			return File.Exists(file) ? JsonSerializer.Deserialize<State>(File.ReadAllText(file), options) : new State();
		}

		public void Save(string file)
		{
			File.WriteAllText(file, JsonSerializer.Serialize(this, options));
		}

		public User UserById(int id) => Users.FirstOrDefault(u => u.Id == id);
		public Resource ResourceById(int id) => Resources.FirstOrDefault(r => r.Id == id);
	}
}
