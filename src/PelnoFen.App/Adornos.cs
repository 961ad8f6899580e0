/*
 * Draws one wardrobe accessory at a time onto a WPF Canvas laid over the face, using fixed
 * coordinates in the face's 170 × 130 space. Dibujar clears the canvas and picks shapes by id.
 * Each shape goes through Poner, which pins it with Canvas.SetLeft/SetTop and adds it as a child.
 * Forma builds Path shapes from path markup, and Pincel makes frozen solid brushes from RGB(A)
 * bytes. Path shapes are placed at 0,0, so the coordinates in their markup are already face
 * coordinates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PelnoFen.App;

/// <summary>
/// Los accesorios del armario dibujados sobre la cara (170 × 130, ojos en x 14–68 y 102–156,
/// y 29–101) con formas sencillas.
/// </summary>
public static class Adornos
{
    /// <summary>
    /// Pincel freezes this brush, so the one static instance can be shared by every canvas on every
    /// call.
    /// </summary>
    private static readonly Brush Tinta = Pincel(20, 20, 24);

    /// <summary>Dibuja el accesorio con ese id del Armario; null (o uno desconocido) no dibuja nada.</summary>
    public static void Dibujar(Canvas lienzo, string? id)
    {
        // Clearing first makes each call replace the previous accessory. A null or unknown id then
        // leaves the canvas empty, because no case matches and nothing is added.
        lienzo.Children.Clear();
        switch (id)
        {
            case "rubor":
                // The alpha of 150 makes both cheek ovals translucent, so the face shows through
                // them.
                Poner(lienzo, new Ellipse { Width = 26, Height = 12, Fill = Pincel(255, 140, 160, 150) }, 28, 104);
                Poner(lienzo, new Ellipse { Width = 26, Height = 12, Fill = Pincel(255, 140, 160, 150) }, 116, 104);
                break;
            case "lentes":
                // Each lens spans x 10–72 (the other 98–160) and y 40–80. That is a few units
                // wider than the eye regions 14–68 and 102–156, so the lenses cover the eyes. The
                // bar at x 70–100 bridges the gap between them.
                Poner(lienzo, new Rectangle { Width = 62, Height = 40, RadiusX = 12, RadiusY = 12, Fill = Tinta }, 10, 40);
                Poner(lienzo, new Rectangle { Width = 62, Height = 40, RadiusX = 12, RadiusY = 12, Fill = Tinta }, 98, 40);
                Poner(lienzo, new Rectangle { Width = 30, Height = 5, Fill = Tinta }, 70, 48);
                break;
            case "gorra":
                Poner(lienzo, Forma("M 35,24 A 50,26 0 0 1 135,24 Z", Pincel(220, 60, 60)), 0, 0);
                Poner(lienzo, new Rectangle { Width = 70, Height = 6, RadiusX = 3, RadiusY = 3, Fill = Pincel(170, 40, 40) }, 95, 20);
                break;
            case "audifonos":
                Poner(lienzo, Forma("M 6,60 A 79,56 0 0 1 164,60", null, Tinta, 6), 0, 0);
                Poner(lienzo, new Rectangle { Width = 12, Height = 34, RadiusX = 5, RadiusY = 5, Fill = Tinta }, 0, 48);
                Poner(lienzo, new Rectangle { Width = 12, Height = 34, RadiusX = 5, RadiusY = 5, Fill = Tinta }, 158, 48);
                break;
            case "corona":
                Poner(lienzo, Forma("M 55,26 L 55,4 L 70,16 L 85,0 L 100,16 L 115,4 L 115,26 Z", Pincel(250, 204, 21)), 0, 0);
                break;
            case "gorro-fiesta":
                // The cone tip at y −14 and the ball at y −20 sit above the canvas top. They stay
                // visible only while the canvas does not clip its children.
                Poner(lienzo, Forma("M 62,26 L 85,-14 L 108,26 Z", Pincel(94, 200, 255)), 0, 0);
                Poner(lienzo, new Ellipse { Width = 12, Height = 12, Fill = Pincel(250, 204, 21) }, 79, -20);
                break;
            case "bigote":
                Poner(lienzo, Forma("M 85,108 C 70,98 50,104 46,116 C 60,110 72,114 85,112 C 98,114 110,110 124,116 C 120,104 100,98 85,108 Z", Tinta), 0, 0);
                break;
            case "monoculo":
                // The 66-unit ring placed at 96,32 spans x 96–162 and y 32–98, circling the right
                // eye at 102–156. The chain line starts near its lower edge.
                Poner(lienzo, new Ellipse { Width = 66, Height = 66, Stroke = Pincel(250, 204, 21), StrokeThickness = 4 }, 96, 32);
                Poner(lienzo, new Line { X1 = 150, Y1 = 92, X2 = 164, Y2 = 128, Stroke = Pincel(250, 204, 21), StrokeThickness = 2 }, 0, 0);
                break;
            case "pajarita":
                Poner(lienzo, Forma("M 85,118 L 62,108 L 62,130 Z M 85,118 L 108,108 L 108,130 Z", Pincel(220, 60, 60)), 0, 0);
                Poner(lienzo, new Ellipse { Width = 10, Height = 10, Fill = Pincel(170, 40, 40) }, 80, 113);
                break;
        }
    }

    private static void Poner(Canvas lienzo, UIElement forma, double x, double y)
    {
        Canvas.SetLeft(forma, x);
        Canvas.SetTop(forma, y);
        lienzo.Children.Add(forma);
    }

    /// <summary>
    /// Fill, stroke and thickness are all optional, so the same helper makes both filled shapes and
    /// the stroke-only headphone band.
    /// </summary>
    private static System.Windows.Shapes.Path Forma(string datos, Brush? relleno, Brush? trazo = null, double grosor = 0) =>
        new() { Data = Geometry.Parse(datos), Fill = relleno, Stroke = trazo, StrokeThickness = grosor };

    private static SolidColorBrush Pincel(byte r, byte g, byte b, byte a = 255)
    {
        var p = new SolidColorBrush(Color.FromArgb(a, r, g, b));
        // Freezing makes the brush immutable, which is what allows the shared static one to be
        // reused across canvases.
        p.Freeze();
        return p;
    }
}
