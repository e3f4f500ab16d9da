// Stand-in for the engine's UnityEngine.WWWForm (form data for WWW posts): url-encoded fields, or
// multipart/form-data as soon as binary data is added.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;

	/// <summary>
	/// Fields and files are kept as four parallel lists of name, bytes, file name and MIME type,
	/// and headers and data are both built from those lists when read, so read them after the last
	/// Add call; a single AddBinaryData call turns both into multipart form data that uses this
	/// form's boundary.
	/// </summary>
	public class WWWForm
	{
		private readonly List<string> fieldNames = new List<string>();
		private readonly List<byte[]> fieldValues = new List<byte[]>();
		private readonly List<string> fileNames = new List<string>();
		private readonly List<string> mimeTypes = new List<string>();
		private readonly string boundary = "----form-" + Guid.NewGuid().ToString("N");
		private bool containsFiles;

		public void AddField(string fieldName, string value)
		{
			AddField(fieldName, value, Encoding.UTF8);
		}

		public void AddField(string fieldName, string value, Encoding e)
		{
			fieldNames.Add(fieldName);
			fileNames.Add(null);
			fieldValues.Add(e.GetBytes(value ?? string.Empty));
			mimeTypes.Add("text/plain; charset=\"" + e.WebName + "\"");
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString());
		}

		public void AddBinaryData(string fieldName, byte[] contents)
		{
			AddBinaryData(fieldName, contents, null, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName)
		{
			AddBinaryData(fieldName, contents, fileName, null);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			containsFiles = true;
			// As the engine: PNG data is recognised by its signature, anything else is a .dat octet stream.
			bool png = contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e
				&& contents[3] == 0x47 && contents[4] == 0x0d && contents[5] == 0x0a && contents[6] == 0x1a && contents[7] == 0x0a;
			if (fileName == null)
				fileName = fieldName + (png ? ".png" : ".dat");
			if (mimeType == null)
				mimeType = png ? "image/png" : "application/octet-stream";
			fieldNames.Add(fieldName);
			fileNames.Add(fileName);
			fieldValues.Add(contents);
			mimeTypes.Add(mimeType);
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				if (containsFiles)
					h["Content-Type"] = "multipart/form-data; boundary=\"" + boundary + "\"";
				else
					h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				if (containsFiles)
				{
					for (int i = 0; i < fieldNames.Count; i++)
					{
						StringBuilder sb = new StringBuilder();
						sb.Append("--").Append(boundary).Append("\r\n");
						sb.Append("Content-Type: ").Append(mimeTypes[i]).Append("\r\n");
						sb.Append("Content-Disposition: form-data; name=\"").Append(fieldNames[i]).Append('"');
						if (fileNames[i] != null)
							sb.Append("; filename=\"").Append(fileNames[i]).Append('"');
						sb.Append("\r\n\r\n");
						Write(ms, sb.ToString());
						ms.Write(fieldValues[i], 0, fieldValues[i].Length);
						Write(ms, "\r\n");
					}
					Write(ms, "--" + boundary + "--\r\n");
				}
				else
				{
					for (int i = 0; i < fieldNames.Count; i++)
					{
						if (i > 0)
							Write(ms, "&");
						byte[] name = Encoding.UTF8.GetBytes(fieldNames[i]);
						name = System.Net.WebUtility.UrlEncodeToBytes(name, 0, name.Length);
						ms.Write(name, 0, name.Length);
						Write(ms, "=");
						byte[] value = System.Net.WebUtility.UrlEncodeToBytes(fieldValues[i], 0, fieldValues[i].Length);
						ms.Write(value, 0, value.Length);
					}
				}
				return ms.ToArray();
			}
		}

		private static void Write(MemoryStream ms, string s)
		{
			byte[] b = Encoding.UTF8.GetBytes(s);
			ms.Write(b, 0, b.Length);
		}
	}
}
