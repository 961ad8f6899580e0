using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using PelnoFen.Core;

namespace PelnoFen.App;

/// <summary>
/// La cara de la mascota: dos ojos que se animan según el ánimo, parpadean y
/// miran hacia un punto.
/// </summary>
public partial class CaraObmetro : UserControl
{
    private static Color C(int r, int g, int b) => Color.FromRgb((byte)r, (byte)g, (byte)b);

    // La gama: crema caliente y carbón casi negro.
    private static readonly Color Crema = Color.FromRgb(241, 234, 219);
    private static readonly Color Tinta = Color.FromRgb(20, 20, 24);

    // El color-cara: cada ánimo es un color propio. El acento se avisa con
    // AcentoCambiado.
    private static readonly Dictionary<Animo, Pose> Poses = new()
    {
        // ancho, alto, ángulos, tapa, base, acento
        [Animo.Reposo]        = new(1.00, 1.00,   0,   0, -20, -10, C(163, 230,  53)),
        [Animo.Escucha]       = new(1.10, 1.10,   0,   0, -20, -10, C( 94, 200, 255)),
        [Animo.Alegria]       = new(1.05, 1.05,   0,   0, -20,  36, C( 74, 222, 128)),
        [Animo.Sorpresa]      = new(0.85, 1.25,   0,   0, -20, -10, C(255, 255, 255)),
        [Animo.Enojo]         = new(1.00, 0.90,  22, -22,  28, -10, C(255,  90,  90)),
        [Animo.Tristeza]      = new(1.00, 1.00, -20,  20,  24, -10, C(106, 155, 255)),
        [Animo.Sueno]         = new(1.10, 0.12,   0,   0, -20, -10, C(107, 114, 128)),
        [Animo.Concentracion] = new(1.00, 0.85,   0,   0,  18,  12, C(201, 168, 255)),
    };

    private readonly Ojo _izq, _der;

    public CaraObmetro()
    {
        InitializeComponent();
        var relleno = new SolidColorBrush(Tinta);
        var crema = new SolidColorBrush(Crema);
        _izq = new Ojo(relleno, crema);
        _der = new Ojo(relleno, crema);

        Canvas.SetLeft(_izq.Raiz, 14);
        Canvas.SetTop(_izq.Raiz, 29);
        Canvas.SetLeft(_der.Raiz, 102);
        Canvas.SetTop(_der.Raiz, 29);
        Ojos.Children.Add(_izq.Raiz);
        Ojos.Children.Add(_der.Raiz);

        Poner(Animo.Reposo, 0);
    }

    public void PonerAccesorio(string? id) => Adornos.Dibujar(Adorno, id);

    public void Poner(Animo animo, int ms = 220)
    {
        // An Animo without a row in Poses throws KeyNotFoundException here, so every new mood
        // needs an entry.
        var p = Poses[animo];
        foreach (var (ojo, ang) in new[] { (_izq, p.AngIzq), (_der, p.AngDer) })
        {
            Animar(ojo.Escala, ScaleTransform.ScaleXProperty, p.Ancho, ms);
            Animar(ojo.Escala, ScaleTransform.ScaleYProperty, p.Alto, ms);
            Animar(ojo.AnguloTapa, RotateTransform.AngleProperty, ang, ms);
            // In WPF, Y grows downward, so a larger Tapa lowers the lid. For example, Reposo's -20
            // gives -100, and Enojo's 28 gives -52.
            Animar(ojo.PosTapa, TranslateTransform.YProperty, p.Tapa - Ojo.LargoTapa, ms);
            // A larger Base raises the lower edge. For example, Reposo's -10 gives 90, and
            // Alegria's 36 gives 44.
            Animar(ojo.PosBase, TranslateTransform.YProperty, Ojo.LargoTapa - p.Base, ms);
        }
        // This fires at once, not when the animation ends. The constructor's call reaches no
        // subscriber.
        AcentoCambiado?.Invoke(p.Acento);
    }

    public event Action<Color>? AcentoCambiado;

    public void Parpadear()
    {
        foreach (var ojo in new[] { _izq, _der })
        {
            var a = new DoubleAnimation(1, 0.08, Ms(70)) { AutoReverse = true, FillBehavior = FillBehavior.Stop };
            // One blink closes to 0.08 in 70 ms and reopens in 70 ms. FillBehavior.Stop then drops
            // the animation, so ScaleY returns to its base value.
            ojo.Parpadeo.BeginAnimation(ScaleTransform.ScaleYProperty, a);
        }
    }

    public void Mirar(double nx, double ny, int ms = 140)
    {
        nx = Math.Clamp(nx, -1, 1);
        ny = Math.Clamp(ny, -1, 1);
        foreach (var ojo in new[] { _izq, _der })
        {
            // Clamped input caps the gaze at 30 px sideways and 20 px up or down.
            Animar(ojo.Mirada, TranslateTransform.XProperty, nx * 30, ms);
            Animar(ojo.Mirada, TranslateTransform.YProperty, ny * 20, ms);
        }
    }

    private static TimeSpan Ms(int ms) => TimeSpan.FromMilliseconds(ms);

    private static void Animar<T>(T objeto, DependencyProperty propiedad, double hasta, int ms)
        where T : DependencyObject, IAnimatable
    {
        // El valor actual incluye la animación que sigue viva: partir de él
        // evita un salto de golpe.
        double desde = (double)objeto.GetValue(propiedad);
        // Poner de golpe el valor final; después la animación se encarga de
        // llevarlo gradualmente al mismo sitio.
        objeto.SetValue(propiedad, hasta);
        // With no time or no visible change, the running animation is cleared so the value set
        // above shows immediately.
        if (ms <= 0 || Math.Abs(desde - hasta) < 0.01)
        {
            objeto.BeginAnimation(propiedad, null);
            return;
        }
        var animacion = new DoubleAnimation(desde, hasta, Ms(ms))
        {
            EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
            FillBehavior = FillBehavior.Stop,
        };
        // Capping at 30 fps limits rendering cost for these small moves.
        Timeline.SetDesiredFrameRate(animacion, 30);
        objeto.BeginAnimation(propiedad, animacion);
    }

    private sealed record Pose(double Ancho, double Alto, double AngIzq, double AngDer,
                               double Tapa, double Base, Color Acento);
}
