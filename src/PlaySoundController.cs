/*
 * Plays sounds for a character through public AudioSource fields. PlaySoundPlayerOnly is the
 * public entry, and it does nothing unless IsPlayer is true. It plays an AudioClip argument
 * directly; for a GameObject argument it picks a random AudioSource among the object's direct
 * children and plays that source's clip. Playback always goes through the SoundPlayerOnly source,
 * whose clip is replaced before Play, which stops anything it was playing.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

class PlaySoundController : MonoBehaviour
{
    public AudioSource Steps;
    public AudioSource Voice;
    public AudioSource Damage1;
    public AudioSource Damage2;
    public AudioSource Damage3;
    public AudioSource Cloth;
    public AudioSource ExtraWeapon;
    public AudioSource SoundPlayerOnly;

    AppConfig config;

    public bool IsPlayer { get; set; }

    public void InitConfig(AppConfig cfg)
    {
        config = cfg;
    }

	void Start () {
	
	}
	
	void Update () {
	
	}

    private void PlaySingleClip(AudioClip clip, AudioSource source)
    {
        if (clip != null)
            PlaySound(clip, source);
    }

    private void PlayRandomClip(GameObject gameObj, AudioSource source)
    {
        if (gameObj != null)
        {
            GameObject effectShot = gameObj;
            if (effectShot != null)
            {
                AudioClip clip = GetRandomClip(effectShot.transform);
                if (clip!=null)
                PlaySound(clip, source);
            }
        }
    }

    /// <summary>
    /// Collects the AudioSource of each direct child. Random.Range with int arguments excludes the
    /// upper bound, so the index runs from 0 to Count-1. With no sources it returns 0, and the
    /// count check then yields a null clip.
    /// </summary>
    private AudioClip GetRandomClip(Transform obj)
    {
        List<AudioSource> clips = new List<AudioSource>();
        if (obj!=null)
        for (int i = 0; i < obj.childCount; i++)
        {
            Transform child = obj.GetChild(i);
            if (child != null)
                if (child.gameObject != null)
                {
                    AudioSource source = child.GetComponent<AudioSource>();
                    if (source != null)
                        clips.Add(source);
                }
        }
        AudioClip clip = null;
        int randomClip = UnityEngine.Random.Range(0, clips.Count);
        if (clips.Count > 0 && randomClip < clips.Count)
            clip = clips[randomClip].clip;
        return clip;
    }

    /// <summary>
    /// Assigns the clip to the source before Play, so the source plays this clip from its start.
    /// </summary>
    private void PlaySound(AudioClip clip, AudioSource source)
    {
        if (source == null || clip == null) return;
        source.clip = clip;
        source.Play();
    }

    [Obfuscation(Exclude=true)]
    public void PlaySoundPlayerOnly(UnityEngine.Object gameObj)
    {
        if (IsPlayer)
        {
			if(gameObj is AudioClip)
                PlaySingleClip(gameObj as AudioClip, SoundPlayerOnly);
			else if (gameObj is GameObject)
				PlayRandomClip(gameObj as GameObject, SoundPlayerOnly);
        }
    }
}
