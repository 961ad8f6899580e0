using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using PelnoFen.Core;

namespace PelnoFen.App;

/// <summary>
/// Conecta la mascota con la cuenta del usuario: abre el navegador, escucha la
/// devolución en un puerto local, canjea el código y guarda la sesión cifrada
/// con DPAPI en la carpeta del usuario.
///
/// <c>mind-qr-claim</c> devuelve un <c>token_hash</c> y no una pareja de
/// tokens: se canjea después con el flujo de enlace mágico.
/// </summary>
internal sealed class CuentaObmetro
{
    /// <summary>Clave publicable del proyecto.</summary>
    private const string ClavePublica = "SUPABASE_PUBLISHABLE_KEY";

    public static readonly Uri Web = new("https://mascota.example/");
    public static readonly Uri Proxy = new("https://mascota.example/api/proxy");
    private static readonly Uri Supabase = new("https://project-ref.supabase.co/");

    /// <summary>Puerto local donde se escucha la devolución.</summary>
    private const int Puerto = 47831;

    /// <summary>
    /// With ResponseHeadersRead, this timeout stops once headers arrive, so a long streamed answer
    /// is not cut at 60 s.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(60) };

    private readonly string _carpeta;
    private readonly SemaphoreSlim _candado;
    private SesionObmetro? _sesion;

    public CuentaObmetro(string carpeta)
    {
        _carpeta = carpeta;
        _candado = new SemaphoreSlim(1, 1);
    }

    private string Archivo => Path.Combine(_carpeta, "sesion.bin");

    /// <summary>
    /// A missing file leaves _sesion null, so every read of this property goes back to disk until a
    /// session exists.
    /// </summary>
    public bool Conectada => (_sesion ??= Cargar()) is not null;

    public string Correo => (_sesion ??= Cargar())?.Correo ?? "";

    /// <summary>Devuelve <c>null</c> si entró, o el mensaje de por qué no.</summary>
    public async Task<string?> ConectarAsync(CancellationToken ct = default)
    {
        var par = ParPkce.Nuevo();
        using var escucha = new HttpListener();
        // HttpListener prefixes must end in a slash. The fixed port means only one sign-in can
        // listen at a time.
        escucha.Prefixes.Add($"http://127.0.0.1:{Puerto}/auth/callback/");
        try
        {
            // Start throws HttpListenerException when the port is already taken.
            escucha.Start();
        }
        catch (HttpListenerException)
        {
            return "Otra app está usando el puerto de conexión. Cierra la ventana " +
                   "de inicio de sesión que tengas abierta y prueba otra vez.";
        }

        // UseShellExecute is needed to open a URL in the default browser.
        System.Diagnostics.Process.Start(
            new System.Diagnostics.ProcessStartInfo(par.Pagina(Web).AbsoluteUri)
            { UseShellExecute = true });

        using var tiempo = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // A caller cancellation and the five-minute limit both end up in the timeout message
        // below.
        tiempo.CancelAfter(TimeSpan.FromMinutes(5));
        string? codigo;
        try
        {
            // Only the first request to the callback is answered.
            var contexto = await escucha.GetContextAsync().WaitAsync(tiempo.Token);
            codigo = contexto.Request.QueryString["codigo"];
            const string pagina = "<!doctype html><meta charset=utf-8><title>Pana</title>" +
                "<body style=\"font:16px system-ui;background:#0b0d12;color:#e8eaf0;" +
                "display:grid;place-items:center;height:90vh\">" +
                "<p>Listo: Pana ya está conectada. Puedes cerrar esta pestaña.</p>";
            var bytes = Encoding.UTF8.GetBytes(pagina);
            contexto.Response.ContentType = "text/html; charset=utf-8";
            await contexto.Response.OutputStream.WriteAsync(bytes, ct);
            contexto.Response.Close();
        }
        catch (OperationCanceledException)
        {
            return "Se acabó el tiempo para conectar. Vuelve a intentarlo.";
        }

        // Only a code of exactly 48 characters is exchanged. A missing parameter also lands here.
        if (codigo is null || codigo.Length != 48)
            return "La página no devolvió un código válido.";
        try
        {
            // The verifier comes from the same pair that built the page URL.
            var sesion = await CanjearAsync(codigo, par.Verificador, ct);
            if (sesion is null) return "No se pudo entrar con la cuenta. Inténtalo de nuevo.";
            await GuardarAsync(sesion);
            return null;
        }
        catch (HttpRequestException e)
        {
            // A server error or a rate limit carries its status; only a lost connection has none.
            return e.StatusCode is null ? "Sin conexión con Obmetro. Revisa tu internet."
                                        : "No se pudo entrar con la cuenta. Inténtalo de nuevo.";
        }
    }

    // Canjea el código por un token_hash y éste por una sesión.
    private static async Task<SesionObmetro?> CanjearAsync(string codigo,
        string verificador, CancellationToken ct)
    {
        using var reclamo = new HttpRequestMessage(HttpMethod.Post,
            new Uri(Supabase, "functions/v1/mind-qr-claim"))
        {
            Content = JsonContent.Create(new { code = codigo, verifier = verificador }),
        };
        reclamo.Headers.Add("apikey", ClavePublica);
        using var respuesta = await Http.SendAsync(reclamo, ct);
        if (!respuesta.IsSuccessStatusCode) return null;
        string texto = await respuesta.Content.ReadAsStringAsync(ct);
        using var doc = JsonDocument.Parse(texto);
        // An absent or empty token_hash counts as a failed sign-in.
        string? hash = doc.RootElement.TryGetProperty("token_hash", out var h) ? h.GetString() : null;
        if (string.IsNullOrEmpty(hash)) return null;
        return await AuthAsync("auth/v1/verify", new { type = "magiclink", token_hash = hash }, ct);
    }

    private static async Task<SesionObmetro?> AuthAsync(string ruta, object cuerpo,
        CancellationToken ct)
    {
        using var pedido = new HttpRequestMessage(HttpMethod.Post, new Uri(Supabase, ruta))
        {
            Content = JsonContent.Create(cuerpo),
        };
        pedido.Headers.Add("apikey", ClavePublica);
        using var r = await Http.SendAsync(pedido, ct);
        // A server error or a rate limit is no answer to what was sent, so it fails as a lost
        // connection does; only a refusal gives null.
        if ((int)r.StatusCode >= 500 || r.StatusCode == HttpStatusCode.TooManyRequests)
            throw new HttpRequestException(r.ReasonPhrase, null, r.StatusCode);
        return r.IsSuccessStatusCode
            ? SesionObmetro.Leer(await r.Content.ReadAsStringAsync(ct), DateTimeOffset.UtcNow)
            : null;
    }

    public void Desconectar()
    {
        _sesion = null;
        // Deleting a missing file does not throw. A locked file leaves it on disk, but memory is
        // already cleared.
        try { File.Delete(Archivo); } catch (IOException) { }
    }

    /// <summary>Pregunta a la IA por el proxy y va entregando la respuesta
    /// parcial a medida que llega.</summary>
    public async Task<string> PreguntarAsync(Datos datos,
        IReadOnlyList<MensajeIa> historia, Action<string> parcial,
        CancellationToken ct = default)
    {
        // This runs at most twice. A second 401 falls through to the error below.
        for (int intento = 0; ; intento++)
        {
            var sesion = await SesionVigenteAsync(forzar: intento > 0, ct)
                ?? throw new InvalidOperationException(
                    "Conecta tu cuenta de Obmetro en Ajustes para que te responda la IA.");
            using var pedido = new HttpRequestMessage(HttpMethod.Post, Proxy)
            {
                Content = new StringContent(
                    ConversacionIa.Cuerpo(datos, historia, DateTime.Now).ToJsonString(),
                    Encoding.UTF8, "application/json"),
            };
            pedido.Headers.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", sesion.AccessToken);
            pedido.Headers.Add("X-Obmetro-App", "pana");
            pedido.Headers.Accept.Add(
                new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("text/event-stream"));
            HttpResponseMessage r;
            try
            {
                // ResponseHeadersRead lets the body be read as it streams in.
                r = await Http.SendAsync(pedido,
                    HttpCompletionOption.ResponseHeadersRead, ct);
            }
            catch (HttpRequestException)
            {
                throw new InvalidOperationException("Sin conexión con Obmetro. Revisa tu internet.");
            }
            using (r)
            {
                // Sesión rechazada: se renueva y se repite UNA vez, no más.
                if (r.StatusCode == HttpStatusCode.Unauthorized && intento == 0) continue;
                if (!r.IsSuccessStatusCode)
                {
                    int estado = (int)r.StatusCode;
                    string cuerpo = await r.Content.ReadAsStringAsync(ct);
                    throw new InvalidOperationException(ConversacionIa.Error(estado, cuerpo));
                }
                // Si llega JSON en vez de text/event-stream, es un aviso de error.
                if (r.Content.Headers.ContentType?.MediaType?.Contains(
                        "json", StringComparison.OrdinalIgnoreCase) == true)
                {
                    string cuerpo = await r.Content.ReadAsStringAsync(ct);
                    throw new InvalidOperationException(ConversacionIa.Error(503, cuerpo));
                }
                var texto = new StringBuilder();
                using var flujo = await r.Content.ReadAsStreamAsync(ct);
                using var lector = new StreamReader(flujo, Encoding.UTF8);
                string? linea;
                while ((linea = await lector.ReadLineAsync(ct)) is not null)
                {
                    var trozo = ConversacionIa.LeerLinea(linea);
                    if (trozo is not { Length: > 0 }) continue;
                    texto.Append(trozo);
                    // The callback gets the whole text so far, not just the new piece.
                    parcial(texto.ToString());
                }
                // A stream that ends without any text is reported as a 503.
                if (texto.Length == 0)
                    throw new InvalidOperationException(ConversacionIa.Error(503, null));
                return texto.ToString().Trim();
            }
        }
    }

    private async Task<SesionObmetro?> SesionVigenteAsync(bool forzar, CancellationToken ct)
    {
        // Holding the lock means concurrent callers renew only once and don't each spend the same
        // refresh token.
        await _candado.WaitAsync(ct);
        try
        {
            var s = _sesion ?? (_sesion = Cargar());
            if (s is null) return null;
            if (!forzar && !s.HayQueRenovar(DateTimeOffset.UtcNow)) return s;
            SesionObmetro? nueva;
            try
            {
                nueva = await AuthAsync("auth/v1/token?grant_type=refresh_token",
                    new { refresh_token = s.RefreshToken }, ct);
            }
            catch (HttpRequestException e)
            {
                // No connection, a server error or a rate limit rejects nothing: the stored session
                // stays for the next try.
                throw new InvalidOperationException(e.StatusCode is null
                    ? "Sin conexión con Obmetro. Revisa tu internet." : ConversacionIa.Error(503, ""));
            }
            // A rejected refresh token removes the stored session, so the next call asks to connect
            // again.
            if (nueva is null) { Desconectar(); return null; }   // pedir conexión de nuevo
            await GuardarAsync(nueva with
            {
                Correo = nueva.Correo.Length > 0 ? nueva.Correo : s.Correo,
            });
            // GuardarAsync has just stored the renewed session in _sesion.
            return _sesion;
        }
        finally { _candado.Release(); }
    }

    private async Task GuardarAsync(SesionObmetro sesion)
    {
        // Memory is updated first, so the session stays usable even if the write below throws.
        _sesion = sesion;
        Directory.CreateDirectory(_carpeta);
        byte[] datos = JsonSerializer.SerializeToUtf8Bytes(sesion);
        await File.WriteAllBytesAsync(Archivo,
            ProtectedData.Protect(datos, null, DataProtectionScope.CurrentUser));
    }

    private SesionObmetro? Cargar()
    {
        try
        {
            if (!File.Exists(Archivo)) return null;
            byte[] cifrado = File.ReadAllBytes(Archivo);
            byte[] bruto = ProtectedData.Unprotect(cifrado, null, DataProtectionScope.CurrentUser);
            return JsonSerializer.Deserialize<SesionObmetro>(bruto);
        }
        catch (Exception e) when (e is IOException or CryptographicException or JsonException)
        {
            return null; // cuenta cifrada para otro usuario o dañada: se conecta de nuevo
        }
    }
}
