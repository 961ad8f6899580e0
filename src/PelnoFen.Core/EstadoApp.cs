using System.Text.Json;

namespace PelnoFen.Core;

/// <summary>
/// Ninguna is the zero value, so a default or unset Accion means no action.
/// </summary>
public enum Accion
{
    Ninguna, Estado, Ordenar, AbrirConWindows, NoAbrirConWindows, Girar
}

public enum Animo
{
    Reposo, Escucha, Alegria, Sorpresa, Enojo, Tristeza, Sueno, Concentracion
}

public enum Requisito { Racha, DiasJuntos, Pack }

/// <summary>
/// Todo lo que Obmetro recuerda entre una sesión y otra: se guarda entero en un JSON.
/// </summary>
public sealed class Datos
{
    public List<Habito> Habitos { get; set; } = [];
    public List<Tarea> Tareas { get; set; } = [];
    public List<Recordatorio> Recordatorios { get; set; } = [];
    /// <summary>Lo que le pidieron recordar («recuerda que…»), de la más antigua a la última.</summary>
    public List<string> Notas { get; set; } = [];

    public string? Nombre { get; set; }
    public string NombreMascota { get; set; } = "Obmetro";
    public int? CumpleDia { get; set; }
    public int? CumpleMes { get; set; }

    /// <summary>Respuestas a sus preguntas, por la clave de cada pregunta.</summary>
    public Dictionary<string, string> Gustos { get; set; } = [];
    /// <summary>Una entrada por día, con la fecha en yyyy-MM-dd.</summary>
    public Dictionary<string, string> Diario { get; set; } = [];

    // Las visitas: minuto de cada inicio, días de uso y las fechas de lo que ya se dijo.
    public List<int> Inicios { get; set; } = [];
    public int DiasDeUso { get; set; }
    public int UltimoHito { get; set; }
    public DateOnly? PrimerDia { get; set; }
    public DateOnly? UltimaVisita { get; set; }
    public DateOnly? UltimaFechaEspecial { get; set; }
    public DateOnly? UltimoSaludo { get; set; }
    public DateOnly? UltimoAvisoRachas { get; set; }
    public DateOnly? UltimoResumen { get; set; }
    public DateOnly? UltimoResumenSemana { get; set; }
    public DateOnly? UltimoDiario { get; set; }

    // La pregunta en curso, la ignorada y el ritmo de las preguntas.
    public string? PreguntaPendiente { get; set; }
    public DateTime? PreguntaHecha { get; set; }
    public string? IgnoradaClave { get; set; }
    public DateTime? IgnoradaDesde { get; set; }
    public DateOnly? UltimaPregunta { get; set; }
    public DateTime? UltimaPreguntaHora { get; set; }
    public int PreguntasHoy { get; set; }

    // El armario.
    public List<string> Desbloqueados { get; set; } = [];
    public List<string> Packs { get; set; } = [];
    public string? Accesorio { get; set; }

    /// <summary>Segundos de hoy por nombre de programa (lo cuenta el Observador).</summary>
    public Dictionary<string, int> Uso { get; set; } = [];
    /// <summary>El día al que pertenece Uso.</summary>
    public DateOnly? UsoDia { get; set; }

    // Lo que se enciende y se apaga en Ajustes o hablando.
    public bool Observar { get; set; }
    public bool Avisos { get; set; } = true;
    public bool AvisosPc { get; set; } = true;
    public bool Charla { get; set; } = true;
    public bool Preguntas { get; set; } = true;
    public bool Sonidos { get; set; }
    public bool UsarIa { get; set; } = true;
    public bool TareasDeMind { get; set; }

    /// <summary>
    /// El nombre de la persona con la regla de «me llamo…»: la primera palabra, de 2 a 20 letras,
    /// con mayúscula. Null lo omite; cualquier otra cosa devuelve false y no toca nada.
    /// </summary>
    public bool PonerNombre(string? texto)
    {
        if (texto is null) return true;
        var nombre = texto.Trim().Split(' ')[0].Trim(',', '.', '!');
        if (nombre.Length is < 2 or > 20) return false;
        Nombre = char.ToUpper(nombre[0], System.Globalization.CultureInfo.CurrentCulture) + nombre[1..];
        return true;
    }

    private static readonly JsonSerializerOptions Formato = new() { WriteIndented = true };

    /// <summary>Los datos del archivo; si todavía no existe, unos nuevos.</summary>
    public static Datos Cargar(string ruta) =>
        File.Exists(ruta) ? JsonSerializer.Deserialize<Datos>(File.ReadAllText(ruta), Formato) ?? new Datos() : new Datos();

    public void Guardar(string ruta)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ruta))!);
        File.WriteAllText(ruta, JsonSerializer.Serialize(this, Formato));
    }
}

public sealed class Habito
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Texto { get; set; } = "";
    public DateOnly? Creado { get; set; }
    /// <summary>Los días en que se cumplió.</summary>
    public List<DateOnly> Dias { get; set; } = [];
    /// <summary>Minuto del día de cada marca (las 30 últimas).</summary>
    public List<int> Horas { get; set; } = [];
    /// <summary>El día en que el entrenador ya lo recordó.</summary>
    public DateOnly? UltimoAviso { get; set; }

    public bool HechoHoy(DateOnly dia) => Dias.Contains(dia);

    /// <summary>
    /// Días seguidos cumplidos hasta hoy; si hoy aún no se hizo, hasta ayer, porque la racha
    /// sigue viva hasta que acabe el día.
    /// </summary>
    public int Racha(DateOnly hoy)
    {
        var dia = HechoHoy(hoy) ? hoy : hoy.AddDays(-1);
        var n = 0;
        for (; HechoHoy(dia); dia = dia.AddDays(-1)) n++;
        return n;
    }

    /// <summary>La hora a la que suele hacerlo: la mediana de sus marcas, con al menos 5.</summary>
    public int? HoraHabitual() =>
        Horas.Count < 5 ? null : Horas.OrderBy(x => x).ElementAt(Horas.Count / 2);
}

public sealed class Tarea
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Texto { get; set; } = "";
    public bool Hecha { get; set; }
}

/// <summary>Un aviso a una hora, o un temporizador (su texto es la duración).</summary>
public sealed class Recordatorio
{
    public string Texto { get; set; } = "";
    public DateTime Cuando { get; set; }
    public bool EsTemporizador { get; set; }
}
