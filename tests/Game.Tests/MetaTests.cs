using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static TestGame;

// The meta screens as FormManager builds and joins them, driven through their buttons: the
// roulette, the settings, the Facebook login and friends, music and sound, rating the app.
[Collection("Engine")]
public class MetaTests
{
	public const string RouletteForm = @"
RouletteForm
  Roulette
    sec_1
    sec_2
    sec_3
    sec_4
    sec_5
    sec_6
    sec_7
    sec_8
  SectorsQ
  Blockrect
  TimeText: TextMeshProUGUI
  BtnStart: Button, Image
  CancelButton: Button
  EffectContainer
  FlyingPrizeContainer
FrameRoot
  RouletteSectorFrame
    SectorImage: Image
    Icon: Image
    TitleText: TextMeshProUGUI
    SrcSound: AudioSource
";

	public const string SettingsForm = @"
SettingsForm
  SupportButton: Button
  CancelButton: Button
  NotificationsButton: Button
  NotificationsOn: Image
  NotificationsOff: Image
  BtnLeft: Button
  BtnRight: Button
  LangTitle: TextMeshProUGUI
  Title: TextMeshProUGUI
  SupportText: TextMeshProUGUI
  NotificationsText: TextMeshProUGUI
  MusicBtn: Button
    IconOff: Image
  SoundBtn: Button
    IconOff: Image
  FacebookButton: Button
";

	public const string FacebookLoginForm = @"
FacebookLoginForm
  FacebookButton: Button
  CancelButton: Button
";

	public const string FriendInfoForm = @"
FriendInfoForm
  Content
    friendNameText: TextMeshProUGUI
    levelText: TextMeshProUGUI
    MissingDayText: TextMeshProUGUI
    friendAvatar: Image, UrlImageLoader
    CloseButton: Button
    FavoriteBirdPanel: GridLayoutGroup
FrameRoot
  FavoriteBirdFrame
    birdImage: Image
    birdLevelText: TextMeshProUGUI
";

	/// <summary>The lobby's sounds: one node a sound, its AudioSource holding the clip.</summary>
	public const string SoundRoot = @"
SoundRoot
  click: AudioSource
  open_windows: AudioSource
";

	public const string RateAppForm = @"
RateAppForm
  OkButton: Button
  NoButton: Button
  CancelButton: Button
";

	/// <summary>
	/// A player past the tutorials (level 12: the lobby offers the roulette, the mini game, the
	/// Facebook button) with full energy (50 of 50), in English; more may change the profile further.
	/// </summary>
	static TestGame Game(Action<Login> more, params string[] trees)
	{
		return TestGame.AtLevel(12, more: p =>
		{
			p.localuid = "device-1";
			p.language = 1033;
			more?.Invoke(p);
		}, trees: trees);
	}

	static Dictionary<CurrencyType, int> Wallet(PlayerPersistentData p)
	{
		return new[] { CurrencyType.GOLD, CurrencyType.PLATINA, CurrencyType.EMERALD, CurrencyType.KEY }
			.ToDictionary(c => c, c => p.GetMoneyValue(c));
	}

	[Fact]
	public void Roulette_ShowsTheRewardList_SpinsAfterTheVideo_CreditsThePrize_ThenShowsTheCooldown()
	{
		using (var game = Game(null, RouletteForm))
		{
			Assert.True(Until(() => game.Node("RltBtnPanel").gameObject.activeSelf));

			game.Click("RouletteBtn");
			Assert.Equal(FormType.RouletteForm, game.Top);
			// The list is asked for with the energy in percent (full: 100) and shown on the sectors.
			Func<int, Transform> sector = i => game.Node("RouletteForm", "sec_" + i);
			Func<int, string> count = i => Text(game.Node(sector(i), "TitleText"));
			Assert.True(Until(() => count(8) != string.Empty));
			Assert.Equal("[100]", game.Server.Commands.Last(c => c.Key == "rewardlist").Value);
			var icons = new Dictionary<string, CurrencyType> { { "money_1", CurrencyType.GOLD }, { "money_2", CurrencyType.PLATINA }, { "diamond_up_02", CurrencyType.EMERALD }, { "key_up", CurrencyType.KEY } };
			var shown = Enumerable.Range(1, 8).Select(i => (icons[game.Node(sector(i), "Icon").GetComponent<Image>().sprite.name], int.Parse(count(i)))).ToList();
			Assert.Equal(new[] { 100, 10, 5, 150, 250, 1, 10, 500 }, shown.Select(p => p.Item2));

			// The spin waits for the video offer, which completes on the next frame.
			var before = Wallet(game.Player);
			Image start = game.Node("RouletteForm", "BtnStart").GetComponent<Image>();
			game.Click("RouletteForm", "BtnStart");
			Assert.Equal(1f, start.color.a);
			Host.Tick(1f / 30);
			Assert.True(start.color.a < 1f);
			Assert.True(Until(() => !Wallet(game.Player).SequenceEqual(before)));
			Assert.Single(game.Server.Commands, c => c.Key == "rotate");
			Assert.Single(game.Server.Commands, c => c.Key == "getroulettereward");
			// One sector's prize, or the jackpot (gems, five times the list's best gem count).
			var won = Wallet(game.Player).Where(kv => kv.Value != before[kv.Key]).Select(kv => (kv.Key, kv.Value - before[kv.Key])).Single();
			Assert.Contains(won, shown.Append((CurrencyType.EMERALD, 50)));

			// The cooldown the claim starts stops the lobby's wheel, and the form shows it.
			Assert.True(Until(() => !game.Node("RouletteActiveImage").gameObject.activeSelf));
			game.Click("RouletteForm", "CancelButton");
			game.Click("RouletteBtn");
			Assert.Matches("^  (29:[0-5][0-9]|30:00)$", Text(game.Node("RouletteForm", "TimeText")));
			Assert.False(game.Node(sector(1), "TitleText").gameObject.activeSelf);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void Settings_LanguageReloadsTheTexts_TogglesAreSaved_SupportOpensTheLink()
	{
		using (var game = Game(null, SettingsForm))
		{
			Assert.True(Until(() => game.Player.HasServerRecord));
			game.Click("settingsButton");
			Assert.Equal(FormType.SettingsForm, game.Top);
			Transform title = game.Node("SettingsForm", "Title"), lang = game.Node("SettingsForm", "LangTitle");
			Assert.Equal("English", Text(lang));
			// Labels the code fills (the top bar, the map's level numbers) keep their texts.
			Func<string> numbers = () => string.Join(" ", game.Node("LobbyTopForm").GetComponentsInChildren<TextMeshProUGUI>(false)
				.Concat(game.Node("LobbySelectLevelForm").GetComponentsInChildren<TextMeshProUGUI>(false).Where(t => t.name == "LevelText")).Select(t => t.text));
			string shown = numbers();
			Assert.StartsWith("50/50  500 20 10 1 2 3 ", shown);

			// Languages 1049, 1033 (main.xml): right from English is Russian, left goes back.
			game.Click("SettingsForm", "BtnRight");
			Assert.False(game.Node("SettingsForm", "CancelButton").GetComponent<Button>().enabled);
			Assert.True(Until(() => Text(title) == "Настройки"));
			Host.Tick(1f / 30);
			Assert.Equal("Русский", Text(lang));
			Assert.Equal("Поддержка", Text(game.Node("SettingsForm", "SupportText")));
			Assert.Equal(1049, TestGame.SavedProfile().language);
			game.Click("SettingsForm", "BtnLeft");
			Assert.True(Until(() => Text(title) == "Settings"));
			Host.Tick(1f / 30);
			Assert.Equal("English", Text(lang));
			Assert.Equal("Notifications", Text(game.Node("SettingsForm", "NotificationsText")));
			Assert.Equal(1033, TestGame.SavedProfile().language);
			Assert.Equal(shown, numbers());

			// Each toggle flips the setting, its icon, and the saved profile.
			Login was = TestGame.SavedProfile();
			game.Click("SettingsForm", "MusicBtn");
			game.Click("SettingsForm", "SoundBtn");
			game.Click("SettingsForm", "NotificationsButton");
			Login saved = TestGame.SavedProfile();
			Assert.Equal(new[] { !was.music, !was.sound, !was.notification }, new[] { saved.music, saved.sound, saved.notification });
			Assert.Equal(was.music, game.Node("SettingsForm", "MusicBtn", "IconOff").gameObject.activeSelf);
			Assert.Equal(was.sound, game.Node("SettingsForm", "SoundBtn", "IconOff").gameObject.activeSelf);
			Assert.Equal(!was.notification, game.Node("SettingsForm", "NotificationsOn").gameObject.activeSelf);
			Assert.Equal(was.notification, game.Node("SettingsForm", "NotificationsOff").gameObject.activeSelf);

			game.Click("SettingsForm", "SupportButton");
			Assert.Equal(new[] { game.Server.BaseUrl + "/support?loginId=" + game.Player.LoginId }, Host.OpenedUrls);
			game.Click("SettingsForm", "CancelButton");
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void FacebookLogin_LinksTheAccount_FriendsFillTheStripAndTheCard()
	{
		const string Me = "100000000000001", FriendTwo = "100000000000002"; // stubs/Facebook/facebook_user.json
		using (var game = Game(null, FacebookLoginForm, FriendInfoForm))
		{
			// Friend Two has played (synchronized) today at level 4; Friend Three never has.
			Login friend = game.Prototype();
			friend.user.levelCurrent = 4;
			friend.user.pets.Values.First().state = (int)PetState.Inactive;
			game.Server.SetStoredLogin(FriendTwo, Newtonsoft.Json.JsonConvert.SerializeObject(friend));
			Assert.True(Until(() => game.Player.HasServerRecord));
			int diamonds = game.Player.DiamondCount;

			game.Click("FbButton");
			Assert.Equal(FormType.FacebookLoginForm, game.Top);
			game.Click("FacebookLoginForm", "FacebookButton");
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Assert.True(Until(() => game.Player.GetFriends() != null && game.Player.GetFriends().All(f => f.user != null)));

			// The account now is the Facebook one: synchronized, then remapped to the external uid.
			Login saved = TestGame.SavedProfile();
			Assert.Equal(new[] { Me, Me, "device-1" }, new[] { saved.extUid, saved.uid, saved.localuid });
			Assert.NotNull(game.Server.GetStoredLogin(Me));
			Assert.Equal(diamonds + 25, game.Player.DiamondCount);
			Assert.Equal("[" + Me + "," + FriendTwo + ",100000000000003]", game.Server.Commands.Last(c => c.Key == "setfriends").Value);

			// The strip replaces the login button: the known players by level, then empty slots.
			Assert.False(game.Node("FbButton").gameObject.activeSelf);
			Transform strip = game.Node("FriendsPanel", "Panel");
			Assert.True(strip.gameObject.activeInHierarchy);
			Assert.Equal(9, strip.childCount);
			Func<int, string, string> slot = (i, name) => Text(game.Node(strip.GetChild(i), name));
			Assert.Equal(new[] { "1", "12", "2", "4", "", "" }, new[] { slot(0, "FriendRating"), slot(0, "FriendLevel"), slot(1, "FriendRating"), slot(1, "FriendLevel"), slot(2, "FriendRating"), slot(2, "FriendLevel") });

			// An empty slot invites with the localized event text.
			Assert.Contains("to [app_non_users]: Join me in the game and help me through the levels!", Logged(() => game.Click(game.Node(strip.GetChild(2), "AddFriend"))));

			// A friend's slot opens the card.
			game.Click(game.Node(strip.GetChild(1), "AddFriend"));
			Assert.Equal(FormType.FriendFormInfo, game.Top);
			Assert.Equal("Friend Two", Text(game.Node("FriendInfoForm", "friendNameText")));
			Assert.Equal("Level 4", Text(game.Node("FriendInfoForm", "levelText")));
			Assert.Equal("Away for 0 days", Text(game.Node("FriendInfoForm", "MissingDayText")));
			// Its birds are the friend's active (favourite) pets: four of five.
			Assert.Equal(4, game.Node("FriendInfoForm", "FavoriteBirdPanel").childCount);
			game.Click("FriendInfoForm", "CloseButton");
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void MusicAndSound_TheThemePlaysOnlyWhileMusicIsOn_FormSoundsOnlyWhileSoundIsOn()
	{
		using (var game = Game(p => p.music = p.sound = false, SoundRoot, SettingsForm, LobbyTests.StartLevelTree))
		{
			AudioSource music = GameObject.Find("MusicRoot").GetComponent<AudioSource>();
			AudioSource sound = game.Node("SoundRoot").GetComponent<AudioSource>();

			// Saved off: the lobby theme asked for at the start and the form's opening sound stay silent.
			Assert.Equal("MainTheme", music.clip.name);
			Assert.False(music.isPlaying);
			game.Click("settingsButton");
			Assert.Null(sound.lastOneShot);

			// Sound on: the next click sounds. Music on: the theme plays.
			game.Click("SettingsForm", "SoundBtn");
			Host.Tick(1f / 30);
			Assert.Null(sound.lastOneShot);
			game.Click("SettingsForm", "MusicBtn");
			Assert.Equal("click", sound.lastOneShot.name);
			Host.Tick(1f / 30);
			Assert.True(music.isPlaying);
			Assert.Equal("MainTheme", music.clip.name);

			// FormManager stops it for a level (its tile, Play) and asks for it again back on the map
			// (as the result's way back does). No frame runs after Play: the level itself stays unloaded.
			game.Click("SettingsForm", "CancelButton");
			game.Click("BackHolder", "LevelHolder11", "LevelButton");
			game.Click("StartLevelForm", "PlayButton");
			Assert.False(music.isPlaying);
			Assert.Null(music.clip);
			game.Forms.LoadLobby();
			Assert.True(music.isPlaying);
			Assert.Equal("MainTheme", music.clip.name);
			Assert.Empty(Host.Exceptions);
		}
	}

	[Fact]
	public void RateApp_AskedAfterAPlayedLevel_OnceADay_OkOpensTheStorePage()
	{
		// No keys: the mini game lets the player back to the map at once.
		using (var game = Game(p => p.user.money.SetMoneyData(CurrencyType.KEY, 0), LobbyTests.StartLevelTree, PetsAndPrizesTests.MiniGameForm, RateAppForm))
		{
			// The mini game's way back to the map is where the game asks.
			Func<FormType> miniGameAndBack = () =>
			{
				game.Click("MinigameButton");
				Assert.Equal(FormType.MinigameForm, game.Top);
				game.Click("MiniGameForm", "BackToMapButton");
				return game.Top;
			};
			// A level started (its tile, Play), then the map again as the result's back does after a
			// loss. No frame runs in between: the level itself stays unloaded.
			Action playALevel = () =>
			{
				game.Click("BackHolder", "LevelHolder11", "LevelButton");
				game.Click("StartLevelForm", "PlayButton");
				game.Forms.LoadLobby();
			};

			Assert.Equal(FormType.LobbySelectLevelForm, miniGameAndBack());
			playALevel();
			Assert.Equal(FormType.RateAppForm, miniGameAndBack());
			game.Click("RateAppForm", "OkButton");
			Assert.Equal(new[] { "market://details?id=com.example.game" }, Host.OpenedUrls);
			Assert.Equal(FormType.LobbySelectLevelForm, game.Top);
			Login saved = TestGame.SavedProfile();
			Assert.Equal((2, true, DateTime.Today.AddDays(1)), (saved.rateFormShowCount, saved.isRateFormShowToday, saved.nextDay));

			// Not again the same day.
			playALevel();
			Assert.Equal(FormType.LobbySelectLevelForm, miniGameAndBack());
			Assert.Empty(Host.Exceptions);
		}
	}
}
