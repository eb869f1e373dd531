using System.Reflection;
using UnityEngine;

/// <summary>
/// The music player on "MusicRoot": one AudioSource of its own that plays the theme asked for
/// (the lobby, a level, the win and the loss themes, set on the object). Music plays only while
/// the player's MusicEnable is on; the setting is followed every frame, so turning it off stops
/// the theme and turning it on plays the current theme again. A theme left unset plays nothing.
/// </summary>
[Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class LobbyMusicSourceController : MonoBehaviour
{
  public AudioClip MainTheme;
  public AudioClip GameTheme;
  public AudioClip WinTheme;
  public AudioClip LooseTheme;

  private AudioSource source;

  private PlayerPersistentData pData;

  private bool musicEnable;

  /// <summary>
  /// With loop set, a theme starts over when it ends, until another one is asked for.
  /// </summary>
  public void Init(PlayerPersistentData pdata, bool loop)
  {
    pData = pdata;
    if (source == null)
      source = gameObject.AddComponent<AudioSource>();
    source.playOnAwake = false;
    source.loop = loop;
    musicEnable = pData != null && pData.MusicEnable;
  }

  public void PlayMainTheme()
  {
    Play(MainTheme);
  }

  public void PlayGameTheme()
  {
    Play(GameTheme);
  }

  public void PlayWinTheme()
  {
    Play(WinTheme);
  }

  public void PlayLooseTheme()
  {
    Play(LooseTheme);
  }

  public void StopAll()
  {
    if (source == null)
      return;
    source.Stop();
    source.clip = null;
  }

  private void Play(AudioClip theme)
  {
    if (source == null)
      return;
    source.Stop();
    source.clip = theme;
    if (musicEnable)
      source.Play();
  }

  private void Update()
  {
    if (source == null || pData == null || pData.MusicEnable == musicEnable)
      return;

    musicEnable = pData.MusicEnable;
    if (musicEnable)
      source.Play();
    else
      source.Stop();
  }
}
