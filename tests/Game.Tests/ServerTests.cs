using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// The game against the stand-in server: the start (example/FirstScene) boots StartGameManager
// with its own copy of StreamingAssets whose main.xml points at a server started on a free port
// (TestGame).
// A refused sign-in, the remap to the external uid, the friends list and the
// content update all run through the game's own classes as the start joins them.
[Collection("Engine")]
public class ServerTests
{
	const string FacebookUid = "100000000000001"; // the stand-in FB user (stubs/Facebook/facebook_user.json)
	const string FriendUid = "100000000000002";

	[Fact]
	public void RefusedSignIn_OldVersion_ReachesTheConnectionError_AndItsReportsReachSentry()
	{
		using (var game = new TestGame("99.0"))
		{
			string message = null;
			// Boot waits only for the transport to exist, so the handler can be attached before
			// the refusal's error is raised.
			game.Boot(() => game.Transport != null);
			game.Transport.OnConnectionError += m => message = m;
			Assert.True(Host.Run(0, 30, () => message != null));

			Assert.Equal(ClientTransportManager.State.OldVersion, game.Transport.CurrentState);
			// Underscores are read as spaces, so a message with underscores between its words
			// matches too.
			Assert.Contains("old version", message.Replace('_', ' '));
			Assert.False(game.Transport.isOnline);
			Assert.False(game.Player.HasServerRecord);
			Assert.Empty(game.Server.Commands);

			// The refusal's error and the update dialog go to Sentry; an exception logged while they
			// wait is reported once.
			var boom = new InvalidOperationException("boom");
			Debug.LogException(boom);
			Debug.LogException(boom);
			Assert.True(Host.Run(0, 15, () => game.Server.SentryReports.Any(r => r.Contains("boom"))));
			// Runs 2.5 s more with no condition, so a late duplicate report would have time to
			// arrive before the reports are counted.
			Host.Run(0, 2.5);
			var reports = game.Server.SentryReports;
			Assert.Contains(reports, r => r.Contains("token wasn't received"));
			Assert.Contains(reports, r => r.Contains("update dialog"));
			Assert.Single(reports, r => r.Contains("boom"));
		}
	}

	[Fact]
	public void Remap_AfterSyncUnderTheLocalUid_ReplacesTheProfileWithTheServersOneForTheExternalUid()
	{
		using (var game = new TestGame())
		{
			var local = game.Prototype();
			local.localuid = "device-1";
			local.extUid = FacebookUid;
			local.music = false;
			game.SaveProfile(local);
			// The server's stored login for the external uid differs from the local profile in
			// level, pets and gold, so the checks below show which side each value came from.
			var server = game.Prototype();
			server.user.levelCurrent = 7;
			server.user.pets.Remove(server.user.pets.Keys.First());
			server.user.money.SetMoneyData(CurrencyType.GOLD, 4321);
			game.Server.SetStoredLogin(FacebookUid, JsonConvert.SerializeObject(server));

			game.Boot(() => game.Player != null && game.Player.LoginUID == FacebookUid);

			// Other commands are filtered out; the test needs only syncronize to come before
			// login.
			Assert.Equal(new[] { "syncronize", "login" }, game.Server.Commands.Select(c => c.Key).Where(k => k == "syncronize" || k == "login"));
			Assert.Equal("[device-1]", game.Server.Commands.First(c => c.Key == "login").Value);
			Assert.NotNull(game.Server.GetStoredLogin("device-1"));
			Assert.Equal(7, game.Player.CurrentLevel);
			// The prototype has 5 pets and one was removed from the server's copy, leaving 4.
			Assert.Equal(4, game.Player.GetAllAvailablePets().Count);
			Assert.True(Host.Run(0, 10, () => game.Form(FormType.LobbyTopForm).IsOpen));
			Assert.Equal("4321", game.Node("LobbyTopForm", "moneyGoldCountText").GetComponent<TMPro.TextMeshProUGUI>().text);
			// The saved profile takes uid and level from the server, but localuid, extUid and the
			// music setting from the local profile.
			var saved = TestGame.SavedProfile();
			Assert.Equal(FacebookUid, saved.uid);
			Assert.Equal(7, saved.user.levelCurrent);
			Assert.Equal("device-1", saved.localuid);
			Assert.Equal(FacebookUid, saved.extUid);
			Assert.False(saved.music);
			Assert.Null(saved.prototypes);
		}
	}

	[Fact]
	public void SetFriends_AfterSyncUnderTheExternalUid_FillsTheFriendsListWithTheKnownOnes()
	{
		using (var game = new TestGame())
		{
			var local = game.Prototype();
			local.localuid = "device-1";
			// uid already equals the external uid, so this boot has no remap.
			local.uid = local.extUid = FacebookUid;
			game.SaveProfile(local);
			var friend = game.Prototype();
			friend.user.levelCurrent = 4;
			game.Server.SetStoredLogin(FriendUid, JsonConvert.SerializeObject(friend));

			bool received = false;
			game.Boot(() => game.Player != null);
			game.Player.OnFriendsReceived += (s, e) => received = true;
			Assert.True(Host.Run(0, 30, () => received));

			// The third uid has no stored login on the server and is absent from the friends list
			// below.
			Assert.Equal("[" + FacebookUid + "," + FriendUid + ",100000000000003]", game.Server.Commands.Single(c => c.Key == "setfriends").Value);
			var friends = game.Player.GetFriends();
			// The friend at level 4 comes first with rating 1, the player at level 1 second with
			// rating 2.
			Assert.Equal(new[] { FriendUid, FacebookUid }, friends.Select(f => f.uid));
			Assert.Equal(new[] { "Friend Two", "Player One" }, friends.Select(f => f.Name));
			Assert.Equal(new[] { 4, 1 }, friends.Select(f => f.user.levelCurrent));
			Assert.Equal(new[] { 1, 2 }, friends.Select(f => f.Rating));
			// friends[1] is the player, who keeps the prototype's 5 pets.
			Assert.Equal(5, friends[1].user.pets.Count);
		}
	}

	[Fact]
	public void ContentUpdate_DownloadsAndUnzipsUnderPersistentDataPath_WritesItsMarker_ThenSignsIn()
	{
		using (var game = new TestGame())
		{
			string marker = Path.Combine(Application.persistentDataPath, "update-sd.xml");
			// Boot waits until the transport is online, so the update has finished by the time the
			// files are checked.
			game.Boot(() => game.Transport != null && game.Transport.isOnline);

			Assert.Contains("bundles-sd.zip", File.ReadAllText(marker));
			string sd = Path.Combine(Application.persistentDataPath, "sd");
			foreach (string bundle in new[] { "Scenes/match3background_1", "pets/Blue_1_1", "bosses/boss_1", "fx/hit", "fx/smoke" })
				Assert.True(File.Exists(Path.Combine(sd, bundle + ".unity3d")), bundle);
			// The zip folder is gone once the bundles are unpacked.
			Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "zip")));
		}
	}

	[Fact]
	public void ContentUpdate_ABundleWhoseCrcIsNotTheOneItsXmlNames_IsNotApplied_AndTheLoadingScreenSaysSo()
	{
		using (var game = new TestGame())
		using (var update = new HttpListener())
		{
			// An update server whose update.xml names another crc than the bundle it serves has.
			var ms = new MemoryStream();
			// leaveOpen is true and the archive is disposed before ToArray, so the finished zip
			// can still be read from the stream.
			using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
				archive.CreateEntry("fx/hit.unity3d");
			byte[] zip = ms.ToArray();
			byte[] xml = Encoding.UTF8.GetBytes("<update><base name=\"bundles-sd.zip\" crc=\"0badc0de\" checkinfo=\"\"/></update>");
			// Port 0 gets a free port from the OS; the listener is stopped so HttpListener can
			// take that port.
			var tcp = new TcpListener(IPAddress.Loopback, 0);
			tcp.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
			tcp.Stop();
			update.Prefixes.Add(url);
			update.Start();
			bool zipServed = false;
			Task.Run(() =>
			{
				for (var ctx = update.GetContext(); ; ctx = update.GetContext())
				{
					// Any path ending in .zip gets the archive, every other request gets
					// update.xml.
					byte[] body = ctx.Request.Url.AbsolutePath.EndsWith(".zip") ? zip : xml;
					zipServed |= body == zip;
					ctx.Response.OutputStream.Write(body, 0, body.Length);
					ctx.Response.Close();
				}
			});
			string mainXml = Path.Combine(Application.streamingAssetsPath, "cfg", "main.xml");
			File.WriteAllText(mainXml, File.ReadAllText(mainXml).Replace(game.Server.BaseUrl + "/update", url + "update"));

			// Waits until the zip was fetched and the start has dropped its updateManager.
			game.Boot(() => zipServed && TestGame.Field(game.Start, "updateManager") == null);

			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "update-sd.xml")));
			Assert.False(Directory.Exists(Path.Combine(Application.persistentDataPath, "sd")));
			Assert.Equal("Could not download the update", TestGame.Text(GameObject.Find("LoadingScreen").transform.Find("HintText")));
		}
	}
}
