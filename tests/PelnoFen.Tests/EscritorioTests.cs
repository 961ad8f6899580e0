/*
 * Builds a temporary folder with mixed files, plans and applies a tidy-up, and checks which items
 * move and where they land.
 */
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class EscritorioTests
{
    [Fact]
    public void Planifica_aplica_y_no_pisa_un_nombre_ocupado()
    {
        var carpeta = Directory.CreateTempSubdirectory().FullName;
        foreach (var f in new[] { "foto.PNG", "informe.pdf", "acceso.lnk", ".oculto", "raro.xyz" })
            File.WriteAllText(Path.Combine(carpeta, f), f);
        Directory.CreateDirectory(Path.Combine(carpeta, "proyecto"));
        var ocupado = Path.Combine(carpeta, Escritorio.CarpetaDestino, "Imágenes");
        Directory.CreateDirectory(ocupado);
        File.WriteAllText(Path.Combine(ocupado, "foto.PNG"), "vieja");

        // Three files are planned: the image, the PDF and the unknown extension. The shortcut, the
        // dot-file and the subfolder stay where they are.
        var plan = Escritorio.Planificar(carpeta);
        Assert.Equal(["Documentos", "Imágenes", "Otros"], Escritorio.PorCategoria(plan).Select(g => g.Key).Order());
        // The target already holds a foto.PNG, so the moved file becomes "foto (2).PNG" and the
        // old one is left untouched. Planning again after applying finds nothing left to move.
        Assert.Equal(3, Escritorio.Aplicar(plan));

        Assert.Equal("foto.PNG", File.ReadAllText(Path.Combine(ocupado, "foto (2).PNG")));
        Assert.Equal("vieja", File.ReadAllText(Path.Combine(ocupado, "foto.PNG")));
        Assert.True(File.Exists(Path.Combine(carpeta, "acceso.lnk")));
        Assert.True(File.Exists(Path.Combine(carpeta, ".oculto")));
        Assert.True(Directory.Exists(Path.Combine(carpeta, "proyecto")));
        Assert.Empty(Escritorio.Planificar(carpeta));
    }
}
