/*
 * Plays named sound effects from clips held by child objects. Start adds an AudioSource and
 * indexes each direct child's clip by the child's name. One-shots play through that source, while
 * loops play the AudioSource found under the sound's name. Every play request is gated by a flag
 * copied from the player data each frame, so InitConfig must run before the first Update.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class SoundSourceController : MonoBehaviour
{
  private AudioSource source;

  private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

  private PlayerPersistentData pData;

  /// <summary>
  /// False until the first Update, so sounds requested before then are dropped.
  /// </summary>
  private bool soundEnable;

  private void Start()
  {
    source = gameObject.AddComponent<AudioSource>();
    if (source != null)
      ReadClips();
  }

  public void InitConfig(PlayerPersistentData pdata)
  {
    pData = pdata;
  }

  private void Update()
  {
    if (source == null)
    {
      source = gameObject.GetComponent<AudioSource>();
      if (source != null)
      {
        source.volume = 0f;
        ReadClips();
      }
      else
      {
        return;
      }
    }

    // The setting is sampled every frame, so a change takes effect on the next frame.
    soundEnable = pData.SoundEnable;
  }

  private void ReadClips()
  {
    int childCount = transform.childCount;
    for (int i = 0; i < childCount; i++)
    {
      Transform child = transform.GetChild(i);
      AudioSource component = child.GetComponent<AudioSource>();
      if (component != null)
      {
        AudioClip clip = component.clip;
        // The first clip found for a name wins. Children without a source or clip are skipped, and
        // only direct children are read.
        if (clip != null && !clips.ContainsKey(child.name))
          clips[child.name] = clip;
      }
    }
  }

  public void PlayLoop(string sound)
  {
    PlaySound(source, sound, true);
  }

  /// <summary>
  /// Pausing and stopping are not gated by the sound setting, and they do nothing when the name
  /// lookup returns null.
  /// </summary>
  public void PauseLoop(string sound)
  {
    Transform transform = Utils3D.FindTransformByName(source.transform, sound);
    if (!(transform != null))
      return;
    AudioSource component = transform.GetComponent<AudioSource>();
    if (component != null)
      component.Pause();
  }

  public void StopLoop(string sound)
  {
    Transform transform = Utils3D.FindTransformByName(source.transform, sound);
    if (!(transform != null))
      return;
    AudioSource component = transform.GetComponent<AudioSource>();
    if (component != null)
      component.Stop();
  }

  [Obfuscation(Exclude = true)]
  public void PlaySound(GameObject sound)
  {
    if (!(sound != null))
      return;
    AudioSource component = sound.GetComponent<AudioSource>();
    if (!(component != null))
      return;
    AudioClip clip = component.clip;
    if (clip != null && soundEnable)
      source.PlayOneShot(clip, source.volume);
  }

  public void PlaySound(string sound)
  {
    PlaySound(source, sound);
  }

  public void PlaySound(AudioSource audioSource, string sound)
  {
    PlaySound(audioSource, sound, false);
  }

  /// <summary>
  /// The name must be a registered clip even for loops. A loop copies the given source's volume
  /// onto the source found under that name and plays it, leaving that source's own loop setting
  /// unchanged.
  /// </summary>
  public void PlaySound(AudioSource audioSource, string sound, bool loop)
  {
    AudioClip value = null;
    if (audioSource != null && !string.IsNullOrEmpty(sound) && clips.TryGetValue(sound, out value))
    {
      value = clips[sound];
      if (!loop)
      {
        if (soundEnable)
          audioSource.PlayOneShot(value, audioSource.volume);
      }
      else
      {
        Transform transform = Utils3D.FindTransformByName(audioSource.transform, sound);
        if (!(transform != null))
          return;
        AudioSource component = transform.GetComponent<AudioSource>();
        if (component != null && soundEnable)
        {
          component.volume = audioSource.volume;
          component.Play();
        }
      }
    }
  }

  public void StopSound(AudioSource audioSource)
  {
    if (audioSource != null)
      audioSource.Stop();
  }

  /// <summary>
  /// Stops only the main source; sources found by name for loops keep playing.
  /// </summary>
  public void StopSound()
  {
    StopSound(source);
  }
}
