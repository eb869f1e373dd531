using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The client's settings, read from StreamingAssets/cfg/main.xml: each setting is a child element
/// (or an attribute) of the root named like the member. A setting the file leaves out keeps its
/// default; Version comes from the build, not from the file.
/// </summary>
class AppConfig
{
	/// <summary>
	/// Both lists start empty, so they are never null, even when Read returns early. The other
	/// settings start at null, zero or false, except Platform (Android) and ScreenCoef (1).
	/// </summary>
	public AppConfig()
	{
		GraphServers = new List<string>();
		AvailableLanguages = new List<int>();
		Platform = TargetPlatform.Android;
		ScreenCoef = 1f;
	}

	public string Version { get; set; }

	public List<string> GraphServers { get; private set; }

	public string AuthServerUrl { get; private set; }
	public string LoginExternId { get; private set; }
	public int AffiliateId { get; private set; }

	public string PaymentName { get; private set; }
	public string Currency { get; private set; }

	public int DefaultLanguage { get; private set; }
	public List<int> AvailableLanguages { get; private set; }

	public bool UseKeyboard { get; private set; }
	public bool Fps { get; private set; }

	public bool UpdateRes { get; private set; }
	public string UpdateResAndroidUrl { get; private set; }
	public string UpdateResAndroidXml { get; private set; }

	public bool SosEnabled { get; private set; }
	public string SosIp { get; private set; }
	public int SosPort { get; private set; }

	public bool SentryEnabled { get; private set; }
	public string DsnUrl { get; private set; }

	public TargetPlatform Platform { get; private set; }
	public string CurrentBrowser { get; private set; }
	public string SupportUrl { get; private set; }

	public float ScreenCoef { get; private set; }
	public float MaxWidth { get; private set; }
	public float MaxHeight { get; private set; }

	public bool SollerexProxyAnalyticsEnable { get; private set; }
	public bool DevToDevAnalyticsEnable { get; private set; }

	public void Read(IResource resource)
	{
		// A missing resource, document or root element leaves every setting as it was.
		if (resource == null || resource.Xml == null || resource.Xml.DocumentElement == null)
			return;

		var cfg = new XmlNodeCollection(resource.Xml.DocumentElement);

		// Unlike the other settings, this list does not fall back to its current value. An absent
		// element is converted from an empty string.
		GraphServers = CommonConvertUtils.ConvertToListStr(cfg.GetString("GraphServers", string.Empty));

		AuthServerUrl = cfg.GetString("AuthServerUrl", AuthServerUrl);
		LoginExternId = cfg.GetString("LoginExternId", LoginExternId);
		AffiliateId = cfg.GetInt("AffiliateId", AffiliateId);

		PaymentName = cfg.GetString("PaymentName", PaymentName);
		Currency = cfg.GetString("Currency", Currency);

		DefaultLanguage = cfg.GetInt("DefaultLanguage", DefaultLanguage);
		// As with GraphServers, an absent element is converted from an empty string rather than
		// keeping the current list.
		AvailableLanguages = CommonConvertUtils.ConvertToList(cfg.GetString("AvailableLanguages", string.Empty));

		UseKeyboard = cfg.GetBool("UseKeyboard", UseKeyboard);
		Fps = cfg.GetBool("Fps", Fps);

		UpdateRes = cfg.GetBool("UpdateRes", UpdateRes);
		UpdateResAndroidUrl = cfg.GetString("UpdateResAndroidUrl", UpdateResAndroidUrl);
		UpdateResAndroidXml = cfg.GetString("UpdateResAndroidXml", UpdateResAndroidXml);

		SosEnabled = cfg.GetBool("SosEnabled", SosEnabled);
		SosIp = cfg.GetString("SosIp", SosIp);
		SosPort = cfg.GetInt("SosPort", SosPort);

		SentryEnabled = cfg.GetBool("SentryEnabled", SentryEnabled);
		DsnUrl = cfg.GetString("DsnUrl", DsnUrl);

		// Enum.Parse is case-sensitive and throws ArgumentException for a name TargetPlatform
		// lacks. Read then stops, and the settings assigned above keep their new values.
		Platform = (TargetPlatform)System.Enum.Parse(typeof(TargetPlatform), cfg.GetString("Platform", Platform.ToString()));
		CurrentBrowser = cfg.GetString("CurrentBrowser", CurrentBrowser);
		SupportUrl = cfg.GetString("SupportUrl", SupportUrl);

		ScreenCoef = cfg.GetFloat("ScreenCoef", ScreenCoef);
		MaxWidth = cfg.GetFloat("MaxWidth", MaxWidth);
		MaxHeight = cfg.GetFloat("MaxHeight", MaxHeight);

		SollerexProxyAnalyticsEnable = cfg.GetBool("SollerexProxyAnalyticsEnable", SollerexProxyAnalyticsEnable);
		DevToDevAnalyticsEnable = cfg.GetBool("DevToDevAnalyticsEnable", DevToDevAnalyticsEnable);
	}
}
