/*
 * Tests pin down three readers: the typed getters of XmlNodeCollection, which take a value from an
 * attribute or from a child element's text alike; the timer texts of Utils.getDateTime; and the
 * Chinese regex that Locale gives.
 */
using System.Xml;
using Xunit;

// The readers of the game's data files and texts, which the start-up and the screens rest on.
public class DataFormatTests
{
	[Fact]
	public void XmlNodeCollection_ReadsAttributesAndChildElementsAlike()
	{
		var doc = new XmlDocument();
		doc.LoadXml("<root><Reward Level=\"2\" gold=\"1.5\"><platina>7</platina><flag>true</flag></Reward></root>");
		var reward = new XmlNodeCollection(doc.DocumentElement).GetChild("Reward");

		Assert.Equal(2, reward.GetInt("Level"));
		Assert.Equal(7, reward.GetInt("platina", 0));
		Assert.Equal(1.5f, reward.GetFloat("gold"));
		// A name that is neither an attribute nor a child gives the default passed in, here 9.
		Assert.Equal(9, reward.GetInt("missing", 9));
		Assert.True(reward.GetBool("flag", false));
		Assert.Null(reward.GetChild("nothing"));
	}

	[Fact]
	public void GetDateTime_FormatsTimerTexts()
	{
		Assert.Equal("01:02:03", Utils.getDateTime(3723, false, true, true, true, false, false));
		Assert.Equal("00:05", Utils.getDateTime(5, false, false, true, true, true, false));
		// 26 × 3600 = 93600 seconds reads 26:00:00, so with these arguments the hours run past 24.
		Assert.Equal("26:00:00", Utils.getDateTime(26 * 3600, false, true, true, true, false, true));
		// A negative count of seconds gives an empty text.
		Assert.Equal(string.Empty, Utils.getDateTime(-1, false, true, true, true, true, false));
	}

	[Fact]
	public void Locale_ChineseRegex_TakesHanziAndExtensionB_NotCyrillicOrGreek()
	{
		var chinese = Locale.GetRegexByLanguage((int)Codepages.Chinese, false);
		Assert.Matches(chinese, "中文");
		Assert.Matches(chinese, "\U00020000");
		Assert.DoesNotMatch(chinese, "привет");
		Assert.DoesNotMatch(chinese, "αβγ");
		// With the second argument true, text that holds the Extension B character does not match.
		Assert.DoesNotMatch(Locale.GetRegexByLanguage((int)Codepages.Chinese, true), "中文\U0002A6D6");
	}
}
