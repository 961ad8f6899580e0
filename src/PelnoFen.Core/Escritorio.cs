namespace PelnoFen.Core;

/// <param name="Origen">Ruta actual del archivo.</param>
/// <param name="Destino">A dónde va (todavía no existe hasta aplicar).</param>
public sealed record Movimiento(string Origen, string Destino);

/// <summary>
/// Ordenar el Escritorio: planifica quién va dónde SIN tocar nada y aplica el plan
/// cuando se confirma. La separación existe por una razón: es el único sitio de
/// toda la app que mueve archivos, así que lo primero que se ve es la lista
/// completa y solo al final se ejecuta.
///
/// Solo archivos sueltos de la raíz: no recursivo (las carpetas —tus
/// proyectos— se quedan quietas).
/// </summary>
public static class Escritorio
{
    /// <summary>
    /// A subfolder of the scanned folder. Enumeration is not recursive, so files already filed
    /// there are never planned again.
    /// </summary>
    public const string CarpetaDestino = "Ordenado";

    /// <summary>
    /// Por categoría, y nunca por fecha: en un escritorio el qué eres sirve más
    /// que el cuándo.
    /// </summary>
    static readonly Dictionary<string, string> PorExtension = Construir();

    static Dictionary<string, string> Construir()
    {
        var d = new Dictionary<string, string>();
        void Grupo(string categoria, params string[] exts) { foreach (var e in exts) d[e] = categoria; }
        Grupo("Imágenes", ".png", ".jpg", ".jpeg", ".gif", ".webp", ".bmp", ".svg", ".ico", ".heic");
        Grupo("Documentos", ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt", ".md", ".csv", ".odt", ".rtf");
        Grupo("Comprimidos", ".zip", ".rar", ".7z", ".tar", ".gz");
        Grupo("Instaladores", ".exe", ".msi", ".msix", ".iso");
        Grupo("Audio y video", ".mp3", ".wav", ".mp4", ".mkv", ".avi", ".mov", ".webm");
        Grupo("Código", ".cs", ".js", ".ts", ".json", ".py", ".sql", ".html", ".css", ".xml");
        return d;
    }

    /// <summary>Lo que no es trabajo de nadie: no se mueve.</summary>
    static readonly HashSet<string> Ignorar = new(StringComparer.OrdinalIgnoreCase)
    {
        ".lnk", ".url", ".ini", ".tmp", ".crdownload", ".part",
    };

    public static IReadOnlyList<Movimiento> Planificar(string carpeta)
    {
        var plan = new List<Movimiento>();
        foreach (var ruta in Directory.EnumerateFiles(carpeta))
        {
            // Lowercased because PorExtension uses the default ordinal comparer, so ".PNG" would
            // otherwise miss.
            string ext = Path.GetExtension(ruta).ToLowerInvariant();
            if (Ignorar.Contains(ext)) continue;
            var attrs = File.GetAttributes(ruta);
            if ((attrs & (FileAttributes.Hidden | FileAttributes.System)) != 0) continue;
            // Unlisted extensions go to "Otros".
            string cat = PorExtension.GetValueOrDefault(ext, "Otros");
            plan.Add(new Movimiento(ruta, Path.Combine(carpeta, CarpetaDestino, cat, Path.GetFileName(ruta))));
        }
        return plan;
    }

    /// <summary>
    /// Devuelve cuántos se movieron. Un archivo en uso o sin permiso se salta y
    /// sigue: un escritorio compartido trae de todo y no merece abortar por uno.
    /// </summary>
    public static int Aplicar(IEnumerable<Movimiento> plan)
    {
        int movidos = 0;
        foreach (var m in plan)
        {
            try
            {
                // The plan may be stale by the time it is applied.
                if (!File.Exists(m.Origen)) continue;     // se lo llevaron mientras: da igual
                Directory.CreateDirectory(Path.GetDirectoryName(m.Destino)!);
                // File.Move without overwrite throws if the destination exists. Libre avoids that,
                // and a file appearing in between is caught below as an IOException.
                File.Move(m.Origen, Libre(m.Destino));
                movidos++;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // uno en uso o sin permiso: se salta y seguimos
            }
        }
        return movidos;
    }

    /// <summary>Agrupa el plan por categoría para pintarlo como un informe.</summary>
    public static IEnumerable<IGrouping<string, Movimiento>> PorCategoria(IEnumerable<Movimiento> plan) =>
        plan.GroupBy(m => Path.GetFileName(Path.GetDirectoryName(m.Destino))!);

    /// <summary>Un nombre libre: "informe (2).pdf" si ya existía.</summary>
    static string Libre(string ruta)
    {
        if (!File.Exists(ruta)) return ruta;
        string dir = Path.GetDirectoryName(ruta)!;
        string nombreBase = Path.GetFileNameWithoutExtension(ruta);
        string ext = Path.GetExtension(ruta);
        // Counting starts at 2, so "informe.pdf" becomes "informe (2).pdf", then "(3)", with no
        // upper limit.
        for (int i = 2; ; i++)
        {
            string candidato = Path.Combine(dir, $"{nombreBase} ({i}){ext}");
            if (!File.Exists(candidato)) return candidato;
        }
    }
}
