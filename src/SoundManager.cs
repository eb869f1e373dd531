/*
 * MusicSourceController mutes the AudioSource on its object when it first finds it, and restarts
 * it whenever its volume is above zero but it has stopped. SoundManager only holds the sound and
 * music controllers handed to it.
 */
using System.Reflection;
using UnityEngine;

[Obfuscation(Exclude = true, ApplyToMembers = false)]
internal class MusicSourceController : MonoBehaviour
{
  private AudioSource source;

  private void Start()
  {
    source = gameObject.GetComponent<AudioSource>();
    if (source != null)
      source.volume = 0f;
  }

  private void Update()
  {
    // Retries the lookup each frame until a source appears, muting it once found.
    if (source == null)
    {
      source = gameObject.GetComponent<AudioSource>();
      if (source != null)
        source.volume = 0f;
      else
        return;
    }

    if (source.volume > 0f && !source.isPlaying)
      source.Play();
  }
}

internal class SoundManager
{
  public SoundSourceController SoundSourceController { get; private set; }

  public LobbyMusicSourceController MusicSourceController { get; private set; }

  public void SetSoundSource(SoundSourceController ssc)
  {
    SoundSourceController = ssc;
  }

  public void SetMusicSource(LobbyMusicSourceController msc)
  {
    MusicSourceController = msc;
  }
}
