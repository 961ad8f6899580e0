using Microsoft.Win32;

namespace PelnoFen.App;

/// <summary>La entrada de inicio de Windows del usuario: si la mascota se abre al encender.</summary>
public static class InicioConWindows
{
    private const string Clave = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Nombre = "PelnoFen";

    public static bool Activo
    {
        get
        {
            using var run = Registry.CurrentUser.OpenSubKey(Clave);
            return run?.GetValue(Nombre) is string;
        }
    }

    /// <summary>Pone o quita la entrada, que arranca este mismo programa con <see cref="Program.ArgumentoInicio"/>.</summary>
    public static void Poner(bool activo)
    {
        using var run = Registry.CurrentUser.CreateSubKey(Clave);
        if (activo) run.SetValue(Nombre, $"\"{Environment.ProcessPath}\" {Program.ArgumentoInicio}");
        else run.DeleteValue(Nombre, throwOnMissingValue: false);
    }
}
