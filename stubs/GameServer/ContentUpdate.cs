// Stands in for the game's auth and game servers (not the real server): the content update that
// MobileUpdateManager downloads (the update XML, then the zip it names).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security;

namespace GameServer
{
	public sealed partial class StandInServer
	{
		byte[] updateZip;

		/// <summary>The folder holding ppoints.json and update/: next to this assembly.</summary>
		static string DataFolder()
		{
			string location = typeof(StandInServer).Assembly.Location;
			return string.IsNullOrEmpty(location) ? AppContext.BaseDirectory : Path.GetDirectoryName(location);
		}

		/// <summary>
		/// The placeholder bundles under update/, zipped with paths relative to that folder (the
		/// client unpacks them into persistentDataPath/{hd|sd}). Built once; hd and sd get the same
		/// placeholders.
		/// </summary>
		byte[] UpdateZip()
		{
			lock (sync)
			{
				if (updateZip != null)
					return updateZip;
				string root = Path.Combine(DataFolder(), "update");
				var files = new List<string>(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
				files.Sort(StringComparer.Ordinal);
				using (var ms = new MemoryStream())
				{
					using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
					{
						foreach (string file in files)
						{
							string name = Path.GetRelativePath(root, file).Replace('\\', '/');
							var entry = zip.CreateEntry(name, CompressionLevel.Optimal);
							using (var s = entry.Open())
							{
								byte[] data = File.ReadAllBytes(file);
								s.Write(data, 0, data.Length);
							}
						}
					}
					updateZip = ms.ToArray();
				}
				Log("built the update zip: " + files.Count + " placeholder bundles, " + updateZip.Length + " bytes");
				return updateZip;
			}
		}

		static string ZipName(string res)
		{
			return "bundles-" + res + ".zip";
		}

		void HandleUpdateXml(HttpListenerContext ctx, string res)
		{
			string version = ctx.Request.QueryString["v"];
			byte[] zip = UpdateZip();
			string xml = string.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<update><base name=\"{0}\" crc=\"{1}\" checkinfo=\"\"/></update>\n",
				SecurityElement.Escape(ZipName(res)), Codec.Crc32Hex(zip));
			Log("update xml " + ctx.Request.Url.AbsolutePath + " for client version " + (version ?? "(none)"));
			Reply(ctx, 200, "text/xml", xml);
		}

		void HandleUpdateZip(HttpListenerContext ctx, string res)
		{
			byte[] zip = UpdateZip();
			Log("update zip " + ctx.Request.Url.AbsolutePath + " (" + zip.Length + " bytes)");
			Reply(ctx, 200, "application/zip", zip);
		}
	}
}
