using System.Media;

namespace PelnoFen.App;

/// <summary>El ruidito de la mascota: un «blip» corto y bajito, hecho aquí mismo.</summary>
public static class Sonido
{
    private static readonly Lazy<SoundPlayer> Blip = new(() => new SoundPlayer(Onda()));

    public static void Suave() => Blip.Value.Play();

    /// <summary>Un WAV de 120 ms que sube de 660 a 880 Hz y se apaga solo.</summary>
    private static MemoryStream Onda()
    {
        const int frecuencia = 22050, muestras = frecuencia * 120 / 1000;
        var wav = new MemoryStream();
        var w = new BinaryWriter(wav);
        w.Write("RIFF"u8); w.Write(36 + muestras * 2); w.Write("WAVEfmt "u8);
        w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(frecuencia); w.Write(frecuencia * 2);
        w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(muestras * 2);
        double fase = 0;
        for (int i = 0; i < muestras; i++)
        {
            double t = (double)i / muestras;
            fase += 2 * Math.PI * (660 + 220 * t) / frecuencia;
            w.Write((short)(Math.Sin(fase) * Math.Sin(Math.PI * t) * 5000));
        }
        wav.Position = 0;
        return wav;
    }
}
