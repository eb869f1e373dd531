/*
 * Builds every file location and download address the client uses. Shipped configuration,
 * localization and GUI bundles are read from Unity's streaming assets folder. Scenes, effects,
 * pets and bosses come from unpacked bundles under the persistent data folder, in an "hd" or "sd"
 * subfolder chosen by the resource flag. Downloaded zip archives and the update list also live
 * under the persistent data folder, and their server addresses are built from the config's URL
 * with the same quality suffix.
 */
using UnityEngine;

internal class PathBuilder : IPathBuilder
{
  /// <summary>
  /// Picks hd or sd for GUI item bundles only; HDres drives every other quality choice.
  /// </summary>
  private bool HDgui;

  private bool HDres;

  protected AppConfig cfg;

  public PathBuilder(bool HDres, bool HDgui, AppConfig cfg)
  {
    this.HDgui = HDgui;
    this.HDres = HDres;
    this.cfg = cfg;
  }

  protected string graphicDefenitionPath()
  {
    return HDres ? "hd" : "sd";
  }

  protected string guiGraphicDefenitionPath()
  {
    return HDgui ? "hd" : "sd";
  }

  protected virtual string getFilesystemPath(bool persistencePath = false)
  {
    string result = "file:///";
    if (!persistencePath)
      result = string.Empty;
    return result;
  }

  public override string GetScenePath(string name)
  {
    return string.Format("{0}{1}/Scenes/{2}.unity3d", getFilesystemPath(true), GetUnZipBundlePath(), name);
  }

  public override string GetGuiPath(string name)
  {
    return getFilesystemPath(false) + Application.streamingAssetsPath + "/Gui/" + name + ".unity3d";
  }

  public override string GetMainXml()
  {
    return getFilesystemPath(false) + Application.streamingAssetsPath + "/cfg/main.xml";
  }

  public override string GetLocalizationSetUrl(int lngCode)
  {
    return getFilesystemPath(false) + Application.streamingAssetsPath + "/lng/" + lngCode + ".xml";
  }

  public virtual string GetCursorPath()
  {
    return "Cursors/cursor";
  }

  public override string GetGuiItemsPath(string name)
  {
    // The quality suffix appears in both the folder and the file name: the name "shop" with HDgui
    // true gives ".../Gui/shop_hd/shop_hd.unity3d".
    return string.Format("{0}{1}/Gui/{2}_{3}/{2}_{3}.unity3d", getFilesystemPath(false), Application.streamingAssetsPath, name, guiGraphicDefenitionPath());
  }

  public override string GetBossHitEffect()
  {
    return string.Format("{0}{1}/fx/{2}.unity3d", getFilesystemPath(true), GetUnZipBundlePath(), "hit");
  }

  public override string GetBossExplosionEffect()
  {
    return string.Format("{0}{1}/fx/{2}.unity3d", getFilesystemPath(true), GetUnZipBundlePath(), "smoke");
  }

  public override string GetBuildVersionPath()
  {
    return "client";
  }

  public override string GetPetBundle(string petUniqId)
  {
    return string.Format("{0}{1}/pets/{2}.unity3d", getFilesystemPath(true), GetUnZipBundlePath(), petUniqId);
  }

  public override string GetBossBundle(string bossUniqId)
  {
    return string.Format("{0}{1}/bosses/{2}.unity3d", getFilesystemPath(true), GetUnZipBundlePath(), bossUniqId);
  }

  public override string GetLevelsData()
  {
    return string.Format("{0}{1}/cfg/{2}.txt", getFilesystemPath(false), Application.streamingAssetsPath, "levels");
  }

  /// <summary>
  /// Unlike the other paths, this one gets no prefix from getFilesystemPath.
  /// </summary>
  public override string GetUserData()
  {
    return Application.persistentDataPath + "/user";
  }

  public override string GetNewUserData()
  {
    return string.Format("{0}{1}/cfg/{2}.json", getFilesystemPath(false), Application.streamingAssetsPath, "user_prototype");
  }

  public override string GetPetPrototypes()
  {
    return string.Format("{0}{1}/cfg/{2}.json", getFilesystemPath(false), Application.streamingAssetsPath, "pets");
  }

  public override string GetLevelBack(string uniq)
  {
    return getFilesystemPath(false) + Application.streamingAssetsPath + "/Gui/level_backs/back_" + uniq + ".unity3d";
  }

  public override string GetLottoRewards()
  {
    return string.Format("{0}{1}/cfg/{2}.xml", getFilesystemPath(false), Application.streamingAssetsPath, "lotto");
  }

  public override string GetGameCommonData()
  {
    return string.Format("{0}{1}/cfg/{2}.xml", getFilesystemPath(false), Application.streamingAssetsPath, "game");
  }

  public override string GetTutorialSettings()
  {
    return string.Format("{0}{1}/cfg/{2}.xml", getFilesystemPath(false), Application.streamingAssetsPath, "tutorial");
  }

  public override string GetZipBundlePath(string name)
  {
    return string.Format("{0}/zip/{1}", Application.persistentDataPath, name);
  }

  public virtual string GetZipBundleFolder()
  {
    return string.Format("{0}/zip", Application.persistentDataPath);
  }

  public override string GetUnZipBundlePath()
  {
    return string.Format("{0}/{1}", Application.persistentDataPath, graphicDefenitionPath());
  }

  public virtual string GetZipBundleUrl(string name)
  {
    // The argument order differs from the placeholder order. The quality goes after a dash on the
    // base URL and the name comes last, giving URL + "-sd/" + name.
    return string.Format("{0}-{2}/{1}", cfg.UpdateResAndroidUrl, name, graphicDefenitionPath());
  }

  public override string GetUpdateBundleXmlUrl()
  {
    // Adds the config version as a query parameter, so each version requests a distinct address.
    // The local copy from GetUpdateBundleXml uses the same file name without it.
    return string.Format("{0}-{2}/{1}-{2}.xml?v={3}", cfg.UpdateResAndroidUrl, cfg.UpdateResAndroidXml, graphicDefenitionPath(), cfg.Version);
  }

  public virtual string GetUpdateBundleXml()
  {
    string arg = string.Format("{0}-{1}.xml", cfg.UpdateResAndroidXml, graphicDefenitionPath());
    return string.Format("{0}/{1}", Application.persistentDataPath, arg);
  }
}
