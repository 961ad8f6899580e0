/*
 * Tests the wardrobe. Accessories are earned from habit streaks, and only earned ones can be worn.
 * Redemption codes must carry a signature from the expected key, so codes that are foreign-signed,
 * tampered, malformed or missing their prefix unlock nothing.
 */
using System.Security.Cryptography;
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class ArmarioTests
{
    [Fact]
    public void Una_racha_gana_un_accesorio_y_no_se_puede_llevar_uno_no_ganado()
    {
        var b = new Banco();
        b.Di("hábito leer");
        b.Datos.Habitos[0].Dias.AddRange([b.Hoy.AddDays(-3), b.Hoy.AddDays(-2), b.Hoy.AddDays(-1)]);

        // Three consecutive days ending yesterday earn exactly one accessory. The second Revisar
        // returns nothing, so each accessory is handed out only once.
        Assert.Equal(["lentes"], Armario.Revisar(b.Datos, b.Hoy).Select(a => a.Id));
        Assert.Empty(Armario.Revisar(b.Datos, b.Hoy));
        Assert.True(Armario.Poner(b.Datos, "lentes"));
        Assert.False(Armario.Poner(b.Datos, "corona"));
        Assert.False(Armario.Poner(b.Datos, "bigote"));
        Assert.Equal("lentes", b.Datos.Accesorio);
    }

    [Fact]
    public void Los_codigos_que_la_clave_del_fabricante_no_firma_se_rechazan()
    {
        using var otra = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var ajeno = Armario.Firmar(Packs.Fiesta, otra);
        var partes = ajeno[5..].Split('.');
        // Converts base64url back to standard base64, padding to a multiple of 4, so one byte of
        // the signed data can be flipped. The data is then re-encoded while keeping the original
        // signature.
        var datos = Convert.FromBase64String(partes[0].Replace('-', '+').Replace('_', '/').PadRight((partes[0].Length + 3) / 4 * 4, '='));
        datos[^2] ^= 1;
        var cambiado = "PANA-" + Convert.ToBase64String(datos).TrimEnd('=').Replace('+', '-').Replace('/', '_') + "." + partes[1];

        var d = new Datos();
        foreach (var codigo in new[] { "", "hola", "PANA-", "PANA-abc.def", "PANA-a.b.c", ajeno, cambiado, ajeno.Replace("PANA-", "") })
            Assert.Null(Armario.Canjear(d, codigo));
        Assert.Empty(d.Packs);
        // A rejected code adds no pack, so the pack's accessory still cannot be worn.
        Assert.False(Armario.Poner(d, "gorro-fiesta"));
    }
}
