// A plain stand-in for the Unity engine: textures, sprites, cameras and audio, which keep state but show and play nothing.
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Always returns true and only reads width and height from a PNG header; Unity decodes PNG
        /// or JPG data and returns false when it cannot.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G'
                && data[12] == (byte)'I' && data[13] == (byte)'H' && data[14] == (byte)'D' && data[15] == (byte)'R')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite();
        }
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioClip : Object
    {
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            isPlaying |= clip != null;
        }
    }
}
