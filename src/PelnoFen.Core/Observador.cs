namespace PelnoFen.Core;

/// <summary>
/// Los ojos de Obmetro cuando se lo pides («mira lo que hago»): cuenta cuánto tiempo pasas hoy
/// en cada programa (solo su nombre, nunca el contenido) y de vez en cuando lo comenta.
/// </summary>
public sealed class Observador
{
    /// <summary>Con más inactividad que esto no cuenta el tiempo y la racha sin pausa vuelve a empezar.</summary>
    private const int Inactivo = 300;

    /// <summary>Programas y títulos que distraen del foco.</summary>
    private static readonly string[] Distracciones =
        ["youtube", "netflix", "twitch", "tiktok", "instagram", "facebook", "twitter", "reddit",
         "discord", "steam", "spotify", "whatsapp", "telegram"];

    private readonly Datos _datos;
    private readonly Random _azar;
    private DateTime? _ultimaMirada;
    private DateTime? _activoDesde;
    private DateTime _ultimoComentario;
    private bool _pausaDicha;

    public Observador(Datos datos, Random? azar = null)
    {
        _datos = datos;
        _azar = azar ?? new Random();
    }

    /// <summary>
    /// Anota el rato desde la última mirada en el programa que está delante y devuelve un
    /// comentario si toca, o null (casi siempre).
    /// </summary>
    public Respuesta? Mirar(string proceso, string titulo, DateTime ahora, int segundosInactivo, TimeSpan? restanteConcentracion)
    {
        var hoy = DateOnly.FromDateTime(ahora);
        if (_datos.UsoDia != hoy) { _datos.Uso.Clear(); _datos.UsoDia = hoy; }
        // Only up to 10 s per look counts, so a sleeping PC adds nothing.
        var paso = _ultimaMirada is { } antes ? Math.Clamp((int)(ahora - antes).TotalSeconds, 0, 10) : 0;
        _ultimaMirada = ahora;
        if (segundosInactivo >= Inactivo) { _activoDesde = null; _pausaDicha = false; return null; }
        _activoDesde ??= ahora;
        if (string.IsNullOrWhiteSpace(proceso)) return null;
        _datos.Uso[proceso] = _datos.Uso.GetValueOrDefault(proceso) + paso;

        // A comment every 10 minutes at most.
        if (ahora - _ultimoComentario < TimeSpan.FromMinutes(10)) return null;
        var mirado = (proceso + " " + titulo).ToLowerInvariant();
        Respuesta? dicho = null;
        if (restanteConcentracion is { } resta && Distracciones.Any(mirado.Contains))
            dicho = new Respuesta($"Oye, estamos en foco: te quedan {Comandos.Formato(resta)}. {proceso} puede esperar", Animo.Enojo, Accion.Ninguna, 6);
        else if (!_pausaDicha && ahora - _activoDesde >= TimeSpan.FromMinutes(90))
        {
            _pausaDicha = true;
            dicho = new Respuesta($"Llevas {Comandos.Formato(ahora - _activoDesde.Value)} sin pausa. Levántate y estira un poco", Animo.Sorpresa, Accion.Ninguna, 8);
        }
        else if (_datos.Uso[proceso] >= 3600 && _azar.Next(600) == 0)
            dicho = new Respuesta($"Hoy ya llevas {Comandos.Formato(TimeSpan.FromSeconds(_datos.Uso[proceso]))} en {proceso}", Animo.Escucha, Accion.Ninguna, 6);
        if (dicho is not null) _ultimoComentario = ahora;
        return dicho is null ? null : dicho with { Silencioso = true };
    }

    /// <summary>En qué se fue el día: los programas más usados de hoy, o cómo activarlo.</summary>
    public Respuesta Resumen(DateTime ahora)
    {
        if (!_datos.Observar)
            return new Respuesta("No estoy mirando lo que haces. Si quieres que lo cuente, dime «mira lo que hago».", Animo.Escucha, Accion.Ninguna, 7);
        var usados = _datos.UsoDia == DateOnly.FromDateTime(ahora)
            ? _datos.Uso.Where(u => u.Value >= 60).OrderByDescending(u => u.Value).Take(5).ToList()
            : [];
        if (usados.Count == 0)
            return new Respuesta("Hoy todavía no he visto nada que contar.", Animo.Escucha);
        return new Respuesta("Hoy: " + string.Join(", ", usados.Select(u => $"{u.Key} {Comandos.Formato(TimeSpan.FromSeconds(u.Value))}")) + ".",
            Animo.Escucha, Accion.Ninguna, 9) { Breve = "Tu día en pantalla" };
    }
}
