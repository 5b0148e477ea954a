using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single scene-wide player of named clips, each on its own AudioSource; a second instance
/// destroys its own GameObject.
/// </summary>
public class GlobalAudioController : MonoBehaviour
{
    public static GlobalAudioController Instance { get; private set; }

    [SerializeField]
    private List<AudioClip> clips = new List<AudioClip>();

    private readonly Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// Loops the clip until Stop is called with its name.
    /// </summary>
    public void Play(string clipName)
    {
        AudioSource source = GetSource(clipName);
        if (source == null)
            return;

        source.loop = true;
        source.Play();
    }

    public void Stop(string clipName)
    {
        GetSource(clipName)?.Stop();
    }

    public void PlayOneShot(string clipName, float volume)
    {
        AudioSource source = GetSource(clipName);
        if (source == null)
            return;

        source.PlayOneShot(source.clip, volume);
    }

    private AudioSource GetSource(string clipName)
    {
        if (sources.TryGetValue(clipName, out AudioSource source))
            return source;

        AudioClip clip = clips.Find(c => c != null && c.name == clipName);
        if (clip == null)
        {
            Debug.LogWarning("Unknown audio clip: " + clipName);
            return null;
        }

        source = gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        sources.Add(clipName, source);
        return source;
    }
}
