using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// The start: StartGameManager boots from the first scene's placeholders (example/FirstScene) and
// the shipped data, through the stand-in player loop, to the lobby; a second start finds the profile.
// The first start logs to an SOS viewer that doesn't listen (a port just closed): logging stays off;
// its language files hold a comment and an empty text.
[Collection("Engine")]
public class StartTests
{
	[Fact]
	public void Start_BootsToTheLobby_SavesTheNewProfile_AndTheNextStartFindsIt()
	{
		using (var game = new TestGame())
		{
			var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			closed.Start();
			int sosPort = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
			closed.Stop();
			string mainXml = Path.Combine(Application.streamingAssetsPath, "cfg", "main.xml");
			File.WriteAllText(mainXml, File.ReadAllText(mainXml).Replace("<SosEnabled>false</SosEnabled>",
				"<SosEnabled>true</SosEnabled><SosIp>127.0.0.1</SosIp><SosPort>" + sosPort + "</SosPort>"));
			// The language files carry a translator's note and a text not yet written.
			foreach (string lng in Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "lng")))
				File.WriteAllText(lng, File.ReadAllText(lng).Replace("<root>", "<root>\n  <!-- to do -->\n  <t name=\"1\"></t>"));
			game.Boot();
			var start = game.Start;
			var player = game.Player;
			var storage = (LocalDataStorage)TestGame.Field(start, "localStorage");
			var loc = (LocalizationManager)TestGame.Field(start, "localizationManager");
			var tutorial = game.Manager<TutorialManager>();

			// Profile from the prototype, synchronised with the server, saved in PlayerPrefs.
			Assert.True(player.LoginNew);
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, player.LocalUID);
			Assert.True(Host.Run(0, 20, () => player.HasServerRecord), "no uid from the server's syncronize");
			var saved = JsonConvert.DeserializeObject<Login>(System.Text.Encoding.UTF8.GetString(
				Utils.EncryptBase64(PlayerPrefs.GetString("player_prefs_sec"))));
			Assert.Equal(player.LoginUID, saved.uid);
			Assert.Equal(player.LocalUID, saved.localuid);
			Assert.Equal(saved.id, JsonConvert.DeserializeObject<Login>(game.Server.GetStoredLogin(saved.uid)).id);
			Assert.Equal(1, saved.user.levelCurrent);

			// Pets, levels, lotto, game and tutorial data, and the language.
			Assert.Equal(5, player.GetAllAvailablePets().Count);
			Assert.All(player.GetActivePets().Values, p => Assert.NotNull(p.Prototype));
			Assert.Equal(AbilityType.Selector, player.GetPetData(PetType.Yellow, 1).PetAbility);
			Assert.NotEmpty(storage.GetLevelDataById(1));
			Assert.NotNull(storage.GetLottoLogic());
			Assert.Equal(5, storage.ExRateInfos.GetExrate(CurrencyType.EMERALD, CurrencyType.KEY).rate);
			Assert.Equal(14, storage.DailyBonuses.GetTotalDays());
			Assert.NotNull(tutorial.GetStateInfo(TutorialState.BoukanHello));
			Assert.Contains(player.Language, loc.GetAllLanguages());
			Assert.True(loc.Ready);
			Assert.DoesNotContain("!_", loc.Translate("click_to_continue"));
			Transform screen = GameObject.Find("UICamera").transform.Find("Canvas/LoadingScreen");
			Assert.Equal(loc.Translate("tutor_hint_1"), screen.Find("HintText").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal(loc.Translate("environment_loading"), screen.Find("EnvironmentLoadingText").GetComponent<TMPro.TextMeshProUGUI>().text);
			Assert.Equal(100, screen.Find("PercentSlider").GetComponent<UnityEngine.UI.Slider>().value);

			string uid = player.LoginUID;
			Application.Quit();

			// Second start: the saved profile, no new user.
			game.Boot();
			Assert.False(game.Player.LoginNew);
			Assert.Equal(uid, game.Player.LoginUID);
			Application.Quit();
		}
	}
}
