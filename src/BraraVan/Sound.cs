using UnityEngine;

namespace BraraVan
{
    /// <summary>
    /// A sound effect, played through the AudioSource beside it.
    /// </summary>
    public class Sound : MonoBehaviour
    {
        public void Play()
        {
            GetComponent<AudioSource>().Play();
        }
    }
}
