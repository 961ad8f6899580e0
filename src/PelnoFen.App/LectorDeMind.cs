using System.Diagnostics;
using PelnoFen.Core;

namespace PelnoFen.App;

/// <summary>
/// Lee del disco las páginas de Mind: cada carpeta de Documentos\Mind es un espacio y cada
/// archivo Markdown dentro, una página. Las casillas pendientes salen de TareasDeMindLector.
/// </summary>
public static class LectorDeMind
{
    private static readonly string Carpeta =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Mind");

    /// <summary>La página de Mind, para conocerlo si no está.</summary>
    private static readonly Uri Pagina = new("https://mind.example/");

    public static bool HayMind => Directory.Exists(Carpeta);

    /// <summary>Las pendientes de las páginas, de la tocada más recientemente a la más antigua.</summary>
    public static Task<IReadOnlyList<TareaDeMind>> LeerAsync() => Task.Run(() =>
        TareasDeMindLector.Juntar(
            from espacio in new DirectoryInfo(Carpeta).EnumerateDirectories()
            from pagina in espacio.EnumerateFiles("*.md")
            orderby pagina.LastWriteTimeUtc descending
            select (Path.GetFileNameWithoutExtension(pagina.Name), File.ReadAllText(pagina.FullName), espacio.Name)));

    /// <summary>Abre Mind (sus notas) o, si no está, su página.</summary>
    public static void Abrir() =>
        Process.Start(new ProcessStartInfo(HayMind ? Carpeta : Pagina.AbsoluteUri) { UseShellExecute = true });
}
