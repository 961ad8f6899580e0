/*
 * Covers the AI chat layer without a network. It checks building the request body, parsing
 * streamed lines, turning HTTP errors into messages, reading the session JSON, the PKCE pair, and
 * merging checkbox tasks taken from pages.
 */
using System.Security.Cryptography;
using System.Text;
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class IaTests
{
    [Fact]
    public void El_cuerpo_lleva_la_personalidad_los_diez_ultimos_y_ninguna_clave_del_usuario()
    {
        var d = new Datos { Nombre = "Ana" };
        d.Tareas.Add(new Tarea { Texto = "comprar pan" });
        // Twelve alternating messages, where the odd ones come from the user.
        var historia = Enumerable.Range(1, 12).Select(i => new MensajeIa(i % 2 == 1, "m" + i)).ToList();

        var cuerpo = ConversacionIa.Cuerpo(d, historia, new DateTime(2026, 3, 10, 9, 5, 0));
        var mensajes = cuerpo["messages"]!.AsArray();
        // Only the last ten messages are sent, so together with the system message the list has 11
        // entries, starting at m3.
        Assert.Equal(11, mensajes.Count);
        Assert.Equal("system", (string)mensajes[0]!["role"]!);
        var sistema = (string)mensajes[0]!["content"]!;
        Assert.Contains("La persona se llama Ana.", sistema);
        Assert.Contains("comprar pan", sistema);
        Assert.Equal(["m3", "user"], new[] { (string)mensajes[1]!["content"]!, (string)mensajes[1]!["role"]! });
        Assert.Equal("assistant", (string)mensajes[10]!["role"]!);
        // The key field carries a fixed string, so nothing from the user's data is placed there.
        // Streaming is switched on.
        Assert.Equal("__SERVER_MANAGED__", (string)cuerpo["key"]!);
        Assert.True((bool)cuerpo["stream"]!);
    }

    [Fact]
    public void Una_linea_del_stream_se_lee_y_lo_demas_se_salta()
    {
        // Only data lines that carry a delta content yield text. The end marker, comment lines,
        // other delta fields and broken JSON all give null.
        Assert.Equal("Hola", ConversacionIa.LeerLinea("data: {\"choices\":[{\"delta\":{\"content\":\"Hola\"}}]}"));
        Assert.Null(ConversacionIa.LeerLinea("data: [DONE]"));
        Assert.Null(ConversacionIa.LeerLinea(": heartbeat"));
        Assert.Null(ConversacionIa.LeerLinea("data: {\"choices\":[{\"delta\":{\"reasoning\":\"…\"}}]}"));
        Assert.Null(ConversacionIa.LeerLinea("data: {roto"));
    }

    [Fact]
    public void Los_errores_se_dicen_con_el_mensaje_del_agente_o_por_su_estado()
    {
        // A non-empty message field in the body wins. Otherwise the status code picks a fixed
        // text: 401 session expired, 429 daily limit used, other failures "not responding".
        Assert.Equal("Sin saldo", ConversacionIa.Error(402, "{\"message\":\"Sin saldo\"}"));
        Assert.StartsWith("Tu sesión de Obmetro caducó", ConversacionIa.Error(401, ""));
        Assert.StartsWith("Por hoy ya usaste", ConversacionIa.Error(429, "{\"message\":\"\"}"));
        Assert.StartsWith("La IA de Obmetro no responde", ConversacionIa.Error(503, "<html>"));
    }

    [Fact]
    public void La_sesion_se_lee_del_json_y_vence_con_margen()
    {
        var ahora = new DateTimeOffset(2026, 3, 10, 12, 0, 0, TimeSpan.Zero);
        var s = SesionObmetro.Leer("{\"access_token\":\"a\",\"refresh_token\":\"r\",\"user\":{\"email\":\"ana@x.es\"}}", ahora)!;
        Assert.Equal(("a", "r", "ana@x.es"), (s.AccessToken, s.RefreshToken, s.Correo));
        // With no expiry in the JSON the session lasts one hour. Renewal is not due at 58 minutes
        // but is due at 59.
        Assert.Equal(ahora.AddHours(1), s.Vence);
        Assert.False(s.HayQueRenovar(ahora.AddMinutes(58)));
        Assert.True(s.HayQueRenovar(ahora.AddMinutes(59)));
        // A session with no refresh token or user, or text that is not JSON, reads as null.
        Assert.Null(SesionObmetro.Leer("{\"access_token\":\"a\"}", ahora));
        Assert.Null(SesionObmetro.Leer("no", ahora));
    }

    [Fact]
    public void El_desafio_pkce_es_el_sha256_del_verificador()
    {
        var par = ParPkce.Nuevo();
        // 43 characters matches 32 bytes in base64url without padding. The challenge must equal
        // the SHA-256 of the verifier's ASCII bytes, in that same encoding.
        Assert.Equal(43, par.Verificador.Length);
        var esperado = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(par.Verificador)))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        Assert.Equal(esperado, par.Desafio);
        Assert.EndsWith("desafio=" + Uri.EscapeDataString(esperado), par.Pagina(new Uri("https://w.example/")).AbsoluteUri);
    }

    [Fact]
    public void Las_casillas_de_Mind_se_juntan_sin_repetir()
    {
        // Open boxes written as "- [ ]", "* [ ]", "+ [ ]" or a bare "[ ]" become tasks, with bold
        // and link markup stripped. Checked boxes are skipped. Duplicates that differ only in case
        // keep the first, and a blank title becomes "Sin título".
        var tareas = TareasDeMindLector.Juntar([
            ("Casa", "- [ ] comprar **pan**\n- [x] hecho\n* [ ] ver [Notas](abc)", "Personal"),
            ("  ", "+ [ ] COMPRAR PAN\n[ ] regar", "Trabajo"),
        ]);
        Assert.Equal(["comprar pan", "ver Notas", "regar"], tareas.Select(t => t.Texto));
        Assert.Equal(("Casa", "Personal"), (tareas[0].Pagina, tareas[0].Espacio));
        Assert.Equal("Sin título", tareas[2].Pagina);
    }
}
