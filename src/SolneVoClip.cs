/*
 * Pairs an audio clip with its volume, which defaults to 1.
 */
namespace SolneVo
{
    [System.Serializable]
    public class SolneVoClip
    {
        public UnityEngine.AudioClip clip;
        public float volume = 1f;
    }
}
