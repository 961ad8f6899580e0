using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace PelnoFen.Core;

/// <summary>Comando de voz ya interpretado.</summary>
public sealed record Comando(Tipo Tipo, string Texto = "", TimeSpan? Duracion = null);

/// <summary>
/// Interpreta el texto dictado a partir de su primera palabra clave, saltando antes un relleno
/// ("agregar", "nueva", "crear"...), así que "agregar tarea comprar pan" es igual que "tarea comprar pan".
/// <para>
/// Solo compara la primera palabra entera; si no se reconoce, el comando queda como desconocido.
/// </para>
/// </summary>
public static partial class Comandos
{
    /// <summary>Relleno que a veces se dice antes del comando de verdad ("agregar tarea comprar pan").</summary>
    private static readonly HashSet<string> Rellenos =
    [
        "agregar", "anadir", "nueva", "nuevo", "crear", "anota", "anotar"
    ];

    /// <summary>Tiempo máximo que imponemos para no malinterpretar "recordar 5555 minutos".</summary>
    private static readonly TimeSpan Maximo = TimeSpan.FromHours(24);

    /// <summary>Concentración por defecto: Pomodoro, 25 minutos de un tirón.</summary>
    public static readonly TimeSpan ConcentracionPorDefecto = TimeSpan.FromMinutes(25);

    /// <summary>
    /// Null or blank input gives Vacio; any unrecognised first word gives Desconocido carrying the
    /// trimmed input as spoken.
    /// </summary>
    public static Comando Interpretar(string? entrada)
    {
        if (string.IsNullOrWhiteSpace(entrada))
            return new Comando(Tipo.Vacio);

        string texto = entrada.Trim();
        var (verbo, resto) = Separar(texto);

        // A filler word is skipped only when something follows it, so "agregar" alone ends up as
        // Desconocido.
        if (Rellenos.Contains(Normalizar(verbo)) && resto.Length > 0)
            (verbo, resto) = Separar(resto);

        // Accents and case are ignored here. With no text, Concentracion gets the 25-minute default, but
        // text that is not a valid duration leaves Duracion null.
        return Normalizar(verbo) switch
        {
            "tarea" or "tareas"       => resto.Length > 0 ? new Comando(Tipo.Tarea, resto) : new Comando(Tipo.Lista),
            "habito" or "habitos"     => resto.Length > 0 ? new Comando(Tipo.Habito, resto) : new Comando(Tipo.Lista),
            "hecho" or "listo" or "termine" or "completar" or "completa"
                                      => new Comando(Tipo.Hecho, resto),
            "recordar" or "recuerda" or "recuerdame" or "recordatorio"
                                      => InterpretarRecordar(resto),
            "timer" or "alarma" or "cronometro" or "temporizador"
                                      => new Comando(Tipo.Temporizador, "",  TryDuracion(resto, out var d) ? d : null),
            "enfoque" or "pomodoro" or "concentracion" or "foco"
                                      => new Comando(Tipo.Concentracion, "", resto.Length > 0 ? TryDuracion(resto, out var d) ? d : null : ConcentracionPorDefecto),
            "borra" or "quita" or "borrar" or "quitar" or "elimina" or "eliminar"
                                      => new Comando(Tipo.Borrar, resto),
            "basta" or "parar" or "detener" or "cancelar"
                                      => new Comando(Tipo.Detener),
            "estado" or "sistema" or "pc"
                                      => new Comando(Tipo.Estado),
            "orden" or "ordenar" or "limpiar"
                                      => new Comando(Tipo.Ordenar),
            "lista" or "resumen" or "pendientes"
                                      => new Comando(Tipo.Lista),
            "ayuda" or "help" or "?"  => new Comando(Tipo.Ayuda),
            "buenas" or "obmetro" or "hola" or "hey"
                                      => new Comando(Tipo.Saludo),
            _                         => new Comando(Tipo.Desconocido, texto),
        };
    }

    /// <summary>
    /// "recordar leche en 5 minutos" -> recordatorio "leche" dentro de 5 min;
    /// "recordar descargar el puntaje" (sin tiempo) -> recordatorio sin duración.
    /// </summary>
    private static Comando InterpretarRecordar(string resto)
    {
        // The lazy group splits at the first " en ": "leche en casa en 5 min" tries "casa en 5
        // min" as the duration, fails, and keeps the whole phrase with no duration.
        var m = RecordarRegex().Match(resto);
        if (m.Success && TryDuracion(m.Groups["dur"].Value, out var duracion))
            return new Comando(Tipo.Recordar, m.Groups["txt"].Value.Trim(), duracion);

        return new Comando(Tipo.Recordar, resto);
    }

    /// <summary>"5 minutos", "30 s", "2 horas", "1,5 h"; sin unidad se toman minutos.</summary>
    public static bool TryDuracion(string? s, out TimeSpan duracion)
    {
        duracion = default;
        if (string.IsNullOrWhiteSpace(s)) return false;

        var m = DuracionRegex().Match(s);
        if (!m.Success) return false;

        // A decimal comma becomes a point, so "1,5" reads as 1.5 under the invariant culture. Zero
        // is rejected.
        if (!double.TryParse(m.Groups["n"].Value.Replace(',', '.'), NumberStyles.Float,
                             CultureInfo.InvariantCulture, out double n) || n <= 0)
            return false;

        // An unknown unit maps to zero and is rejected below. A missing unit means minutes.
        TimeSpan d = Normalizar(m.Groups["u"].Value) switch
        {
            "min" or "mins" or "minuto" or "minutos" or "m" or ""   => TimeSpan.FromMinutes(n),
            "seg" or "segs" or "segundo" or "segundos" or "s"       => TimeSpan.FromSeconds(n),
            "hora" or "hr" or "hs" or "horas" or "h"                => TimeSpan.FromHours(n),
            _ => TimeSpan.Zero,
        };

        // The limit is inclusive: "1440 min" passes, while "5555 minutos" (about 92.6 h) fails.
        if (d <= TimeSpan.Zero || d > Maximo) return false;

        duracion = d;
        return true;
    }

    /// <summary>"leche en 5 minutos" -> texto y duración.</summary>
    [GeneratedRegex(@"^(?<txt>.+?)\s+en\s+(?<dur>.+)$", RegexOptions.IgnoreCase)]
    private static partial Regex RecordarRegex();

    /// <summary>
    /// Only a number plus one unit word matches, so "1 h 30 min" is not accepted.
    /// </summary>
    [GeneratedRegex(@"^\s*(?<n>\d+(?:[.,]\d+)?)\s*(?<u>[a-zA-Záéíóú]*)\s*$")]
    private static partial Regex DuracionRegex();

    /// <summary>"45 s", "20 min", "1 h 30 min", "2 h".</summary>
    public static string Formato(TimeSpan d)
    {
        // Seconds round up, so 0.2 s shows as "1 s".
        if (d < TimeSpan.FromMinutes(1))      return $"{(int)Math.Ceiling(d.TotalSeconds)} s";

        // Round uses banker's rounding: 61.5 min gives 62, which shows as "1 h 2 min".
        int mins = (int)Math.Round(d.TotalMinutes);
        if (mins < 60)                        return $"{mins} min";
        if (mins % 60 != 0)                   return $"{mins / 60} h {mins % 60} min";
        return $"{mins / 60} h";
    }

    /// <summary>Pasa a minúsculas y sin tildes, para comparar con las palabras clave.</summary>
    public static string Normalizar(string s)
    {
        var sb = new StringBuilder();
        // FormD splits "ñ" into "n" plus a mark, so "añadir" becomes "anadir".
        foreach (char c in s.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(c);
        return sb.ToString();
    }

    /// <summary>Primera palabra y lo que queda.</summary>
    private static (string Verbo, string Resto) Separar(string s)
    {
        // Only a plain space separates the words. Tabs stay inside the first word.
        int i = s.IndexOf(' ');
        return i < 0
            ? (s, "")
            : (s[..i], s[(i + 1)..].Trim());
    }
}
