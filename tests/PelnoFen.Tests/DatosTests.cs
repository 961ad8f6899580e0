/*
 * Checks that Datos survives a save-and-load round trip with every kind of content filled in. Also
 * checks that PonerNombre follows the same rule as the "me llamo" command.
 */
using System.Text.Json;
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class DatosTests
{
    [Fact]
    public void Los_datos_se_guardan_y_se_cargan_enteros()
    {
        var b = new Banco();
        b.Di("hábito leer");
        b.Di("ya leí");
        b.Di("tarea comprar pan");
        b.Di("recordar estirar en 45 min");
        b.Di("recuerda que el gato se llama Miso");
        b.Di("diario buen día");
        b.Di("mi cumpleaños es el 5 de marzo");
        b.Di("mira lo que hago");
        b.A.Mirar("code", "x", 0);
        b.Datos.Packs.Add(Packs.Fiesta);
        Vida.AlAbrir(b.Datos, b.Ahora, new Random(1));

        var ruta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "datos.json");
        b.Datos.Guardar(ruta);
        var leidos = Datos.Cargar(ruta);
        // Comparing the JSON of both objects checks every serialized field at once. Loading a
        // missing path gives fresh defaults instead of failing.
        Assert.Equal(JsonSerializer.Serialize(b.Datos), JsonSerializer.Serialize(leidos));
        Assert.Equal("Obmetro", Datos.Cargar(ruta + ".no").NombreMascota);
    }

    [Fact]
    public void PonerNombre_sigue_la_regla_de_me_llamo()
    {
        var d = new Datos();
        // Only the first word is kept, capitalized. Null is accepted and leaves the name
        // unchanged. A single letter, 21 characters or an empty string is refused.
        Assert.True(d.PonerNombre("ana lópez"));
        Assert.Equal("Ana", d.Nombre);
        Assert.True(d.PonerNombre(null));
        Assert.Equal("Ana", d.Nombre);
        Assert.False(d.PonerNombre(" a "));
        Assert.False(d.PonerNombre(new string('x', 21)));
        Assert.False(d.PonerNombre(""));
        Assert.Equal("Ana", d.Nombre);
    }
}
