using System.Text.RegularExpressions;

namespace PelnoFen.Core;

/// <summary>Una tarea de Mind Map: casilla pendiente sacada de una página, con su ubicación.</summary>
public sealed record TareaDeMind(string Texto, string Pagina, string Espacio);

/// <summary>Extrae y agrupa las casillas pendientes (<c>- [ ]</c>) de páginas de Mind Map. Sin I/O.</summary>
public static partial class TareasDeMindLector
{
    /// <summary>Tope de tareas que se devuelven al juntar páginas.</summary>
    public const int Maximo = 30;

    /// <summary>
    /// Casillas sin tildar (<c>- [ ]</c>, <c>* [ ]</c> o <c>+ [ ]</c>) de un Markdown, en orden de aparición.
    /// El texto de la tarea sale sin marcador ni los enlaces <c>[título](id)</c> que Mind Map mete para
    /// referenciar páginas (se queda con el título). Las casillas marcadas <c>[x]</c> y el resto se ignoran.
    /// </summary>
    public static IEnumerable<string> Pendientes(string? texto)
    {
        // A null or empty text yields nothing instead of throwing.
        if (string.IsNullOrEmpty(texto))
            yield break;
        foreach (Match m in Casilla().Matches(texto))
        {
            // Cleaning can leave nothing, for example a box holding only "**", so such tasks are
            // dropped.
            var limpio = Limpiar(m.Groups[1].Value);
            if (limpio.Length > 0)
                yield return limpio;
        }
    }

    private static string Limpiar(string s)
    {
        // Links are replaced first so their titles survive the later stripping of emphasis marks.
        s = Enlace().Replace(s, "$1");                       // [título](id) → título
        s = s.Replace("**", "").Replace("__", "").Replace("`", "").Replace("~~", "");
        return s.Trim();
    }

    /// <summary>
    /// Junta las pendientes de varias páginas (<c>titulo</c>, <c>markdown</c>, <c>espacio</c>) en orden,
    /// sin repetir iguales (no distingue mayúsculas) y con tope en <see cref="Maximo"/>. Sin I/O.
    /// </summary>
    public static IReadOnlyList<TareaDeMind> Juntar(IEnumerable<(string titulo, string markdown, string espacio)> paginas)
    {
        // Equality follows the current culture, so which texts count as duplicates can vary by
        // machine. The first occurrence wins and keeps its page and space.
        var vistas = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
        var resultado = new List<TareaDeMind>();
        foreach (var (titulo, markdown, espacio) in paginas)
        {
            foreach (var t in Pendientes(markdown))
            {
                if (!vistas.Add(t)) continue;
                resultado.Add(new TareaDeMind(t, string.IsNullOrWhiteSpace(titulo) ? "Sin título" : titulo.Trim(), espacio));
                // Returning here stops reading the remaining pages, because Pendientes is lazy.
                if (resultado.Count >= Maximo) return resultado;
            }
        }
        return resultado;
    }

    // - [ ] tarea / + [ ] tarea / [ ] tarea — el marcador (guion, asterisco o más) al frente es opcional.
    [GeneratedRegex(@"^[ \t]*(?:[-*+][ \t]+)?\[ \][ \t]+(.+?)[ \t]*$", RegexOptions.Multiline)]
    private static partial Regex Casilla();

    [GeneratedRegex(@"\[([^\]]+)\]\([^)]*\)")]
    private static partial Regex Enlace();
}
