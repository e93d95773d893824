// Part of the stand-in for the control server of the live-streaming studio: the speech engine and the
// video renderer behind it are not had here. A voice made from text is a WAV of silence whose length
// follows the text; a video or an image that the server makes or holds is a blank placeholder.
public static class Media
{
    /// <summary>Seconds of speech per character of text, and the shortest voice.</summary>
    public const double SECONDS_PER_CHAR = 0.2;
    public const double MIN_SECONDS = 1;

    public const int SAMPLE_RATE = 16000;

    public static double Seconds(string text)
    {
        return Math.Max(MIN_SECONDS, (text ?? "").Length * SECONDS_PER_CHAR);
    }

    /// <summary>A 16 kHz mono 16-bit WAV of silence as long as the text would take to say.</summary>
    public static byte[] SilentWav(string text)
    {
        int samples = (int)(Seconds(text) * SAMPLE_RATE);
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write("RIFF"u8.ToArray());
        writer.Write(36 + samples * 2);
        writer.Write("WAVEfmt "u8.ToArray());
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)1);
        writer.Write(SAMPLE_RATE);
        writer.Write(SAMPLE_RATE * 2);
        writer.Write((short)2);
        writer.Write((short)16);
        writer.Write("data"u8.ToArray());
        writer.Write(samples * 2);
        writer.Write(new byte[samples * 2]);
        writer.Flush();
        return stream.ToArray();
    }

    /// <summary>The blank placeholder of a file of that name: a 1x1 PNG for images, silence for
    /// .wav, otherwise empty bytes.</summary>
    public static byte[] Placeholder(string name)
    {
        switch (Path.GetExtension(name).ToLowerInvariant())
        {
            case ".png":
            case ".jpg":
                return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
            case ".wav":
                return SilentWav("");
            default:
                return new byte[0];
        }
    }
}
