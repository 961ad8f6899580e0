using PelnoFen.Core;

namespace PelnoFen.Tests;

/// <summary>Un Asistente como lo monta la App, con un reloj que mueve el test y azar con semilla.</summary>
internal sealed class Banco
{
    public DateTime Ahora;
    public readonly Datos Datos = new();
    public readonly Asistente A;

    public Banco(DateTime? ahora = null, int semilla = 7)
    {
        Ahora = ahora ?? new DateTime(2026, 3, 10, 10, 0, 0);
        A = new Asistente(Datos, () => Ahora, new Random(semilla));
    }

    public DateOnly Hoy => DateOnly.FromDateTime(Ahora);

    public Respuesta Di(string texto) => A.Ejecutar(texto);

    public IReadOnlyList<Respuesta> Pasar(TimeSpan t)
    {
        Ahora += t;
        return A.Tick();
    }
}
