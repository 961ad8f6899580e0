using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PelnoFen.Core;

/// <summary>
/// Conversación de la IA del escritorio con la persona, y su personalidad.
/// La mascota no manda la clave de ningún proveedor: el agente de Obmetro la pone
/// en el servidor con los créditos del plan. Aquí se compone la petición con los
/// últimos mensajes y un pequeño contexto de la propia app, y se leen las respuestas.
/// </summary>
public static class ConversacionIa
{
    /// <summary>Mensajes que reenvía cada vez dentro del límite de contexto.</summary>
    public const int MensajesDeContexto = 10;

    /// <summary>
    /// Tope de salida para una respuesta corta y barata,
    /// pero suficiente para una respuesta normal de la mascota.
    /// </summary>
    public const int MaximoDeSalida = 700;

    /// <summary>
    /// Cómo es la mascota y qué sabe de la persona: va una sola vez al principio.
    /// </summary>
    public static string Personalidad(Datos d, DateTime ahora)
    {
        var p = new StringBuilder();
        p.Append($"Eres {d.NombreMascota}, la mascota de escritorio de Obmetro: vives en la parte de arriba de la pantalla ");
        p.Append("y acompañas a la persona mientras trabaja (hábitos, enfoque, descansos y tareas). ");
        p.Append("Respondes en español, con calidez y en pocas frases (como mucho un párrafo corto), sin Markdown ni listas largas. ");
        p.Append("Si no sabes algo, lo dices. No das diagnósticos médicos, legales ni financieros. ");
        var es = System.Globalization.CultureInfo.GetCultureInfo("es-ES");
        // Day and month names come from es-ES whatever the machine's culture.
        p.Append($"Hoy es {ahora.ToString("dddd d 'de' MMMM", es)}, son las {ahora:HH:mm}. ");
        if (!string.IsNullOrWhiteSpace(d.Nombre))
            p.Append($"La persona se llama {d.Nombre}. ");
        // Finished tasks are dropped before the cap of 5. With none pending, or no habits, the
        // sentence is left out.
        var pendientes = d.Tareas.Where(t => !t.Hecha).Select(t => t.Texto).Take(5).ToList();
        if (pendientes.Count > 0)
            p.Append($"Sus tareas pendientes: {string.Join("; ", pendientes)}. ");
        if (d.Habitos.Count > 0)
            p.Append($"Sus hábitos: {string.Join("; ", d.Habitos.Select(h => h.Texto).Take(5))}. ");
        // Trim removes the trailing space each appended sentence leaves.
        return p.ToString().Trim();
    }

    /// <summary>
    /// Cuerpo de la petición: la clave la pone el agente de Obmetro,
    /// así que la mascota nunca manda ninguna.
    /// </summary>
    public static JsonObject Cuerpo(Datos d, IReadOnlyList<MensajeIa> historia, DateTime ahora)
    {
        var mensajes = new JsonArray
        {
            new JsonObject { ["role"] = "system", ["content"] = Personalidad(d, ahora) }
        };
        // The system message goes first and is not counted. Only the last 10 history messages
        // follow it, and a shorter history is sent whole.
        foreach (var m in historia.TakeLast(MensajesDeContexto))
            mensajes.Add(new JsonObject
            {
                ["role"] = m.DelUsuario ? "user" : "assistant",
                ["content"] = m.Texto
            });

        return new JsonObject
        {
            ["api"] = "groq",
            ["model"] = new JsonObject { ["id"] = "openai/gpt-oss-120b" },
            ["messages"] = mensajes,
            ["key"] = "__SERVER_MANAGED__",
            ["stream"] = true,
            ["temperature"] = 0.7,
            ["max_tokens"] = MaximoDeSalida,
            ["reasoning_effort"] = "low"
        };
    }

    /// <summary>
    /// Saca el texto de una línea del stream (<c>data: {...}</c> en formato SSE).
    /// Devuelve null con cualquier otra línea, con un evento sin texto (para el
    /// razonamiento y los heartbeats) o con JSON que no se entienda.
    /// </summary>
    public static string? LeerLinea(string linea)
    {
        var l = (linea ?? "").Trim();
        if (!l.StartsWith("data:", StringComparison.Ordinal)) return null;

        // Cuts the five characters of "data:". The end marker [DONE] and an empty payload return
        // null, just like a heartbeat.
        var datos = l[5..].Trim();
        if (datos.Length == 0 || datos == "[DONE]") return null;

        try
        {
            using var doc = JsonDocument.Parse(datos);
            // Only the first choice's delta.content counts. Events that carry reasoning or no text
            // fall through to null.
            if (doc.RootElement.TryGetProperty("choices", out var opciones)
                && opciones.ValueKind == JsonValueKind.Array
                && opciones.GetArrayLength() > 0
                && opciones[0].TryGetProperty("delta", out var delta)
                && delta.TryGetProperty("content", out var contenido)
                && contenido.ValueKind == JsonValueKind.String)
            {
                return contenido.GetString();
            }
        }
        catch (JsonException)
        {
            // Línea rota o de otro formato: se salta.
        }
        return null;
    }

    /// <summary>
    /// Frase amable para un fallo de la IA.
    /// Si ya viene un mensaje del agente, se muestra tal cual: él sabe
    /// mejor por qué exige volver a entrar o que ya se ha gastado lo de hoy.
    /// </summary>
    public static string Error(int estado, string? cuerpo)
    {
        try
        {
            using var doc = JsonDocument.Parse(cuerpo ?? "");
            // The agent's message wins over the status code. An empty message string falls back to
            // the default phrases.
            if (doc.RootElement.TryGetProperty("message", out var mensaje)
                && mensaje.ValueKind == JsonValueKind.String
                && mensaje.GetString() is { Length: > 0 } texto)
            {
                return texto;
            }
        }
        catch (JsonException)
        {
            // Cuerpo de otro formato: se usa la de por defecto.
        }
        // 402 and 429 both read as the daily credit being used up.
        return estado switch
        {
            401 => "Tu sesión de Obmetro caducó. Vuelve a conectar la cuenta en Ajustes.",
            402 or 429 => "Por hoy ya usaste la IA de Obmetro. Mañana se recarga.",
            _ => "La IA de Obmetro no responde ahora mismo. Inténtalo en un momento."
        };
    }

}

/// <summary>El código que identifica esta conversación mientras la persona entra en su cuenta.</summary>
public sealed record ParPkce(string Verificador, string Desafio)
{
    /// <summary>Uno nuevo por cada intento de conexión.</summary>
    public static ParPkce Nuevo()
    {
        var verificador = Base64Url(RandomNumberGenerator.GetBytes(32));
        // S256 pair: the challenge is the base64url SHA-256 of the verifier's ASCII bytes. 32
        // random bytes give a 43-character verifier; ASCII encoding is exact because base64url
        // only yields ASCII characters.
        return new ParPkce(verificador, Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verificador))));
    }

    /// <summary>Página de entrada de la web a la que se manda este desafío.</summary>
    public Uri Pagina(Uri web) =>
        new(web, "cuenta/conectar?cliente=pana&desafio=" + Uri.EscapeDataString(Desafio));

    /// <summary>En base64url sin relleno, como todo el protocolo.</summary>
    private static string Base64Url(byte[] b) =>
        Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}

/// <summary>
/// La conexión a la cuenta de Obmetro: los tokens, cuándo vencen y el correo.
/// </summary>
public sealed record SesionObmetro(string AccessToken, string RefreshToken, DateTimeOffset Vence, string Correo)
{
    /// <summary>Si toca renovarla antes de pedir nada. Un minuto de margen para no ir al límite.</summary>
    public bool HayQueRenovar(DateTimeOffset ahora) => ahora >= Vence.AddMinutes(-1);

    /// <summary>La sesión del cuerpo de la respuesta, o null si no trae lo que hace falta.</summary>
    public static SesionObmetro? Leer(string json, DateTimeOffset ahora)
    {
        try
        {
            using var doc = JsonDocument.Parse(json ?? "");
            var r = doc.RootElement;
            var access = r.TryGetProperty("access_token", out var a) ? a.GetString() : null;
            var refresh = r.TryGetProperty("refresh_token", out var rf) ? rf.GetString() : null;
            // Both tokens must be present and non-empty. Otherwise the response counts as no
            // session, and the email is optional.
            if (string.IsNullOrEmpty(access) || string.IsNullOrEmpty(refresh)) return null;

            // A missing or non-integer expires_in falls back to 3600 seconds. The expiry is
            // measured from the local ahora, not from any server time.
            var dura = r.TryGetProperty("expires_in", out var d) && d.TryGetInt32(out var e) ? e : 3600;
            var correo = r.TryGetProperty("user", out var u) && u.TryGetProperty("email", out var em)
                ? em.GetString() ?? "" : "";
            // Example: ahora 12:00 with expires_in 3600 gives Vence 13:00, so HayQueRenovar turns
            // true from 12:59 on.
            return new SesionObmetro(access, refresh, ahora.AddSeconds(dura), correo);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
