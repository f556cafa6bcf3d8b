using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Short one-shot sounds by key. Each key has its own voice limit (how many may sound at once) and
/// cooldown (the least time between two starts); a request that breaks either is dropped. The clip
/// for a key is the AudioClip in Resources at "Sfx/" + key; a key with no clip there stays silent
/// but still keeps its cooldown.
/// </summary>
public static class Sfx
{
    /// <summary>
    /// Values are AudioSource priorities (0 most important, 256 least). Zombie sounds rank below
    /// the default 128 of every other sound, so when voices run out the engine drops them first.
    /// </summary>
    public enum ZombiePriority
    {
        Attack = 160
    }

    private const string ClipFolder = "Sfx/";
    private const int DefaultPriority = 128;

    /// <summary>Misses are cached too, so a missing clip is looked up once.</summary>
    private static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    private static readonly Dictionary<string, float> lastStart = new Dictionary<string, float>();
    /// <summary>End times of the voices each key has sounding.</summary>
    private static readonly Dictionary<string, List<float>> voiceEnds = new Dictionary<string, List<float>>();

    /// <summary>
    /// Plays key at position. The pitch is moved at random by up to pitchAmount either way (0.06
    /// gives 0.94 to 1.06).
    /// </summary>
    public static void At(string key, Vector3 position, float volume, int voices, float cooldown, float pitchAmount)
    {
        Play(key, position, volume, DefaultPriority, voices, cooldown, pitchAmount);
    }

    public static void Zombie(string key, Vector3 position, float volume, ZombiePriority priority,
        int voices = 4, float cooldown = 0.1f, float pitchAmount = 0.12f)
    {
        Play(key, position, volume, (int)priority, voices, cooldown, pitchAmount);
    }

    private static void Play(string key, Vector3 position, float volume, int priority, int voices, float cooldown, float pitchAmount)
    {
        float now = Time.time;
        if (lastStart.TryGetValue(key, out float last) && now < last + cooldown) return;
        if (!voiceEnds.TryGetValue(key, out List<float> ends))
        {
            ends = new List<float>();
            voiceEnds[key] = ends;
        }
        ends.RemoveAll(end => end <= now);
        if (ends.Count >= voices) return;

        lastStart[key] = now;
        AudioClip clip = ClipFor(key);
        if (clip == null) return;

        float pitch = 1f + Random.Range(-pitchAmount, pitchAmount);
        // A higher pitch plays the clip faster, so the voice ends sooner.
        float length = clip.length / pitch;
        ends.Add(now + length);

        var go = new GameObject("Sfx " + key);
        go.transform.position = position;
        AudioSource source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.pitch = pitch;
        source.priority = priority;
        source.spatialBlend = 1f;
        source.Play();
        Object.Destroy(go, length);
    }

    private static AudioClip ClipFor(string key)
    {
        if (!clips.TryGetValue(key, out AudioClip clip))
        {
            clip = Resources.Load<AudioClip>(ClipFolder + key);
            clips[key] = clip;
        }
        return clip;
    }
}
