// Stands in for the GifMaker recording plugin: a small replacement written for this project. Nothing is
// rendered: recording counts the frames that would have been captured, saving writes that many blank frames.
using System;
using System.IO;
using System.Text;
using UnityEngine;

public static class GifMaker
{
    private static GifRecordOptions recording;
    private static GifRecordOptions recorded;
    private static float startTime;
    private static int frameCount;

    public class GifRecordOptions
    {
        internal readonly float frameInterval;
        internal readonly int width;
        internal readonly int height;

        public GifRecordOptions(Camera[] cameras, float frameInterval, Rect rect, int width, int height, Action onStartFrameCapture, Action onEndFrameCapture)
        {
            this.frameInterval = frameInterval;
            this.width = Math.Clamp(width, 1, 65535);
            this.height = Math.Clamp(height, 1, 65535);
        }
    }

    public class GifEncodeOptions
    {
        internal readonly string path;
        internal readonly int repeat;
        internal readonly float frameDelay;
        internal readonly Action onComplete;

        public GifEncodeOptions(string path, int repeat, float quality, float frameDelay, Action onComplete)
        {
            this.path = path;
            this.repeat = repeat;
            this.frameDelay = frameDelay;
            this.onComplete = onComplete;
        }
    }

    public static void StartRecord(GifRecordOptions options)
    {
        recording = options;
        startTime = Time.time;
    }

    public static void StopRecord()
    {
        if (recording != null)
        {
            double count = Math.Floor((Time.time - startTime) / (double)recording.frameInterval);
            frameCount = count >= 1 ? (int)Math.Min(200, count) : 1;
            recorded = recording;
            recording = null;
        }
    }

    public static void SaveGif(GifEncodeOptions options)
    {
        if (recorded == null)
        {
            throw new InvalidOperationException("GifMaker: nothing has been recorded");
        }
        string path = Path.GetFullPath(Path.DirectorySeparatorChar == '\\' ? options.path : options.path.Replace('\\', '/'));
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        double delay = Math.Round(options.frameDelay * 100.0);
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(Encoding.ASCII.GetBytes("GIF89a"));
        writer.Write((ushort)recorded.width);
        writer.Write((ushort)recorded.height);
        writer.Write(new byte[] { 0xF0, 0, 0, 0, 0, 0, 0xFF, 0xFF, 0xFF });
        if (options.repeat >= 0)
        {
            writer.Write(Encoding.Latin1.GetBytes("!\u00FF\u000BNETSCAPE2.0\u0003\u0001"));
            writer.Write((ushort)Math.Min(options.repeat, 65535));
            writer.Write((byte)0);
        }
        byte[] pixels = BlankImage((long)recorded.width * recorded.height);
        for (int frame = 0; frame < frameCount; frame++)
        {
            writer.Write(new byte[] { 0x21, 0xF9, 4, 0 });
            writer.Write((ushort)(delay > 0 ? Math.Min(65535, delay) : 0));
            writer.Write(new byte[] { 0, 0, 0x2C, 0, 0, 0, 0 });
            writer.Write((ushort)recorded.width);
            writer.Write((ushort)recorded.height);
            writer.Write(new byte[] { 0, 2 });
            for (int i = 0; i < pixels.Length; i += 255)
            {
                writer.Write((byte)Math.Min(255, pixels.Length - i));
                writer.Write(pixels, i, Math.Min(255, pixels.Length - i));
            }
            writer.Write((byte)0);
        }
        writer.Write((byte)0x3B);
        File.WriteAllBytes(path, stream.ToArray());
        options.onComplete?.Invoke();
    }

    private static byte[] BlankImage(long pixelCount)
    {
        // 3-bit LZW codes (clear = 4, end = 5): a clear before every two pixels keeps the code size from growing.
        MemoryStream stream = new MemoryStream();
        int bits = 0;
        int bitCount = 0;
        for (long i = 0; i <= pixelCount; i++)
        {
            bool pair = i % 2 == 0 && i < pixelCount;
            bits |= (i == pixelCount ? 5 : pair ? 4 : 0) << bitCount;
            bitCount += pair ? 6 : 3;
            for (; bitCount >= 8; bitCount -= 8, bits >>= 8)
            {
                stream.WriteByte((byte)bits);
            }
        }
        if (bitCount > 0)
        {
            stream.WriteByte((byte)bits);
        }
        return stream.ToArray();
    }
}
