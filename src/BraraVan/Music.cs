using UnityEngine;

namespace BraraVan
{
    /// <summary>
    /// Background music on an AudioSource of its own, looping.
    /// </summary>
    public static class Music
    {
        public static AudioSource Source { get; private set; }

        /// <summary>
        /// The volume fades from 0 up to volume over fadeIn seconds.
        /// </summary>
        public static void Play(AudioClip clip, float volume, float fadeIn)
        {
            if (Source == null)
            {
                Source = new GameObject("Music").AddComponent<AudioSource>();
            }
            Source.clip = clip;
            Source.loop = true;
            Source.volume = 0f;
            Source.Play();
            LeanTween.value(0f, volume, fadeIn).setOnUpdate((float v) => { Source.volume = v; });
        }
    }
}
