/*
 * Plays the menu tracks back to back in a shuffled order, and each track plays once before any
 * repeats. Update starts the next clip whenever the source is not playing, and reshuffles once the
 * order is used up. The reshuffle also avoids opening the new order with the track that just
 * ended.
 */
using UnityEngine;

/// <summary>Ana menü müziği: tüm parçalar karışık sırayla bitene kadar çalar, bitince yeniden karıştırılır.</summary>
[RequireComponent(typeof(AudioSource))]
public class MenuMusic : MonoBehaviour
{
    [SerializeField] [Range(0f, 1f)] private float volume = 0.6f;
    [SerializeField] private AudioClip[] tracks;

    private AudioSource source;
    private int[] order;
    private int next;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = false;
        source.spatialBlend = 0f;
        source.volume = volume;
        order = new int[tracks.Length];
        for (int i = 0; i < order.Length; i++) order[i] = i;
        // Starting past the end forces a shuffle before the first track plays.
        next = order.Length;
    }

    private void Update()
    {
        // With an empty track list nothing ever plays.
        if (tracks.Length == 0 || source.isPlaying) return;
        if (next >= order.Length) Shuffle();
        source.clip = tracks[order[next++]];
        source.Play();
    }

    // Fisher-Yates
    private void Shuffle()
    {
        // Index of the clip that just ended, or -1 before anything has played.
        int current = source.clip != null ? System.Array.IndexOf(tracks, source.clip) : -1;
        for (int i = order.Length - 1; i > 0; i--)
        {
            // j ranges over 0..i inclusive, because Random.Range with int arguments excludes the
            // upper bound.
            int j = Random.Range(0, i + 1);
            (order[i], order[j]) = (order[j], order[i]);
        }
        // az önce çalanı listenin başına koyma
        if (order.Length > 1 && order[0] == current) (order[0], order[1]) = (order[1], order[0]);
        next = 0;
    }
}
