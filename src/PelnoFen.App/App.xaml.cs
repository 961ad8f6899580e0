using System.Windows;

namespace PelnoFen.App;

/// <summary>La aplicación: sus estilos y, al arrancar, la mascota (MainWindow).</summary>
public partial class App : Application
{
}
