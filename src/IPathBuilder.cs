/// <summary>
/// Where the game finds its files: configuration, localization, GUI and level bundles, and the
/// bundles that the content update unpacks.
/// </summary>
abstract class IPathBuilder
{
  /// <summary>
  /// Every member is abstract, so each concrete path builder must supply every path itself; there
  /// is no default to fall back on.
  /// </summary>
  public abstract string GetScenePath(string name);

  public abstract string GetGuiPath(string name);

  public abstract string GetMainXml();

  public abstract string GetLocalizationSetUrl(int lngCode);

  public abstract string GetGuiItemsPath(string name);

  public abstract string GetBossHitEffect();

  public abstract string GetBossExplosionEffect();

  public abstract string GetBuildVersionPath();

  /// <summary>
  /// Pet and boss bundles are located by a unique id string, not by a display name.
  /// </summary>
  public abstract string GetPetBundle(string petUniqId);

  public abstract string GetBossBundle(string bossUniqId);

  public abstract string GetLevelsData();

  public abstract string GetUserData();

  public abstract string GetNewUserData();

  public abstract string GetPetPrototypes();

  public abstract string GetLevelBack(string uniq);

  public abstract string GetLottoRewards();

  public abstract string GetGameCommonData();

  public abstract string GetTutorialSettings();

  public abstract string GetZipBundlePath(string name);

  /// <summary>
  /// Unlike GetZipBundlePath, this takes no bundle name, so it gives one path shared by every
  /// unpacked bundle.
  /// </summary>
  public abstract string GetUnZipBundlePath();

  public abstract string GetUpdateBundleXmlUrl();
}
