/*
 * Holds the desktop window's state, constructor and its wardrobe, account, AI chat and Mind task
 * sections. The constructor maps view names to panels, puts a greeting in the chat and wires two
 * timers: a one-second clock that runs `RefrescarVivo` while the window is visible, and a 16 ms
 * timer that types out replies. Closing only hides the window unless `Terminar` was called first.
 * The Obmetro account is created lazily next to the data file. When connected, it answers messages
 * the local assistant didn't understand, streaming text into a live bubble and keeping up to 40
 * messages of history in memory.
 */
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using PelnoFen.Core;

namespace PelnoFen.App;

/// <summary>Vista de escritorio abierta desde la mascota flotante.</summary>
public partial class DeskWindow
{
    /// <summary>
    /// Filled lazily by the `Cuenta` property on first use.
    /// </summary>
    private CuentaObmetro? _cuentaObmetro;
    /// <summary>
    /// True while the browser sign-in is pending; the button is disabled and the status text
    /// changes during that time.
    /// </summary>
    private bool _conectando;
    /// <summary>La conversación con la IA en curso, en memoria (no se guarda en disco).</summary>
    private readonly List<MensajeIa> _historiaIa = new();
    /// <summary>
    /// Blocks a second AI request while one is streaming; a message sent meanwhile gets the local
    /// reply instead.
    /// </summary>
    private bool _pensando;
    /// <summary>
    /// When Mind was last read, for the 30-second throttle.
    /// </summary>
    private DateTime _tareasMindLeidas;

    /// <summary>Cuenta de Obmetro: la guarda en la misma carpeta que los datos.</summary>
    private CuentaObmetro Cuenta => _cuentaObmetro ??=
        new CuentaObmetro(Path.GetDirectoryName(Path.GetFullPath(_isla.RutaDatos))!);

    // ---------- Armario ----------

    private void PintarArmario(Datos d)
    {
        var hoy = DateOnly.FromDateTime(DateTime.Now);
        // Counts the accessories the user already owns.
        var tenidos = Armario.Todos.Count(a => Armario.Tiene(d, a));
        ArmarioTexto.Text = $"Tienes {tenidos} de {Armario.Todos.Count}. Los de constancia se ganan con tus rachas y tus días juntos "
            + $"(tu mejor racha ahora: {Armario.MejorRacha(d, hoy)}); los de los packs, con un código.";

        // Rebuilt from scratch. The first chip, "Nada", has a null id, is always enabled, and
        // takes the accessory off.
        ListaArmario.Children.Clear();
        // Ninguno.
        ListaArmario.Children.Add(ChipArmario("Nada", "Nada", null, d.Accesorio == null, true, "Sin accesorio"));

        foreach (var a in Armario.Todos)
        {
            bool tiene = Armario.Tiene(d, a);
            // Locked accessories show a lock, are disabled, and use the way to earn them as their
            // tooltip.
            ListaArmario.Children.Add(ChipArmario(tiene ? a.Nombre : "🔒 " + a.Nombre, a.Nombre, a.Id, d.Accesorio == a.Id, tiene,
                tiene ? "Ponérselo" : a.Como));
        }
    }

    private Button ChipArmario(string texto, string nombre, string? id, bool puesto, bool disponible, string ayuda)
    {
        // Disabled chips are dimmed to 55% opacity, and the worn one gets a check mark.
        var b = new Button { Content = puesto ? "✓ " + texto : texto, Style = (Style)FindResource("Pastilla"), Margin = new Thickness(0, 0, 8, 8), ToolTip = ayuda, IsEnabled = disponible, Opacity = disponible ? 1 : .55 };
        // The automation name is the plain name without lock or check mark, so screen readers get
        // a stable label.
        AutomationProperties.SetName(b, nombre);
        AutomationProperties.SetHelpText(b, puesto ? "Lo lleva puesto" : ayuda);
        b.Click += (_, _) =>
        {
            // Nothing is saved when `Armario.Poner` refuses. Otherwise the code saves, updates the
            // mascot and this face, then repaints so the check mark moves.
            if (!Armario.Poner(_isla.Datos, id)) return;
            _isla.Guardar();
            _isla.PonerAccesorio(id);
            CaraDesk.PonerAccesorio(id);
            PintarArmario(_isla.Datos);
        };
        return b;
    }

    private void Codigo_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        e.Handled = true;
        Canjear();
    }

    private void Canjear_Click(object sender, RoutedEventArgs e) => Canjear();

    private void Canjear()
    {
        var codigo = CampoCodigo.Text.Trim();
        if (codigo.Length == 0) return;
        // `Armario.Canjear` receives the data, the trimmed code and a fixed string literal. It
        // returns the unlocked pack, or null when the code is rejected.
        var pack = Armario.Canjear(_isla.Datos, codigo, "MF" + "kwEwY" + "HKoZIzj0CAQYIKoZIzj0DAQc" + "DQgAEu" + "Q+qP2OafKMj" + "oy6/Er6AC0" + "2ajpLHpA+O" + "ZFt9fCKdZ" + "vElsONBHqofn" + "zuf9YdHDB" + "GNc3jTQMi2" + "+LK+CZFTOD" + "UHnA==");
        if (pack is not null)
        {
            CampoCodigo.Clear();
            _isla.Guardar();
            // Lists the names of every accessory belonging to that pack.
            var nombres = Armario.Todos.Where(a => a.Pack == pack).Select(a => a.Nombre);
            ResultadoCodigo.Text = $"¡Listo! Pack «{Packs.Nombre(pack)}»: {string.Join(", ", nombres)}.";
            _isla.Decir(new Respuesta("¡Gracias! Ya tengo el pack " + Packs.Nombre(pack) + ". Elige qué me pongo.",
                Animo.Alegria, Accion.Ninguna, 5));
        }
        else
        {
            ResultadoCodigo.Text = "Ese código no es válido. Revisa que esté completo (empieza por PANA-).";
        }
        // Repaints in both cases, so newly unlocked chips become enabled.
        PintarArmario(_isla.Datos);
    }

    /// <summary>Revisa la constancia al abrir y avisa si ganó algo.</summary>
    private void RevisarArmario()
    {
        // Returns the accessories newly earned as of today. Only when there are some does the code
        // save and announce them, with names lowercased and joined by " y ".
        var nuevos = Armario.Revisar(_isla.Datos, DateOnly.FromDateTime(DateTime.Now));
        if (nuevos.Count == 0) return;
        _isla.Guardar();
        _isla.Decir(new Respuesta(
            "¡Desbloqueaste " + string.Join(" y ", nuevos.Select(a => a.Nombre.ToLowerInvariant())) + "! Póntelo en Ajustes → Armario.",
            Animo.Alegria, Accion.Ninguna, 8) { Breve = "¡Accesorio nuevo!" });
    }

    // ---------- Cuenta de Obmetro ----------

    private void PintarCuenta(Datos d)
    {
        // A pending connection takes priority, then a connected account, then the invitation to
        // connect.
        EstadoCuenta.Text = _conectando ? "Termina de entrar en la página de Obmetro que se abrió…"
            : Cuenta.Conectada ? "Conectada como " + Cuenta.Correo + ". Lo que no sé responder lo contesta Obmetro IA."
            : "Conéctala para conversar de cualquier tema con Obmetro IA (gratis, con límite diario).";
        BotonCuenta.Content = Cuenta.Conectada ? "Desconectar" : "Conectar";
        BotonCuenta.IsEnabled = !_conectando;
        BotonUsarIa.Background = d.UsarIa ? Lima : Brushes.Transparent;
        BotonTareasMind.Background = d.TareasDeMind ? Lima : Brushes.Transparent;
    }

    private async void Cuenta_Click(object sender, RoutedEventArgs e)
    {
        // The same button toggles: a connected account is disconnected at once.
        if (Cuenta.Conectada)
        {
            Cuenta.Desconectar();
            PintarCuenta(_isla.Datos);
            return;
        }
        // The flag is set and painted before awaiting, so the button stays disabled during
        // sign-in.
        _conectando = true;
        PintarCuenta(_isla.Datos);
        var error = await Cuenta.ConectarAsync();
        _conectando = false;
        PintarCuenta(_isla.Datos);
        // Brings this window back to the front after the browser sign-in.
        Activate();
        _isla.Decir(error is null
            ? new Respuesta("¡Conectada! Ahora puedo responderte de cualquier tema con Obmetro IA.", Animo.Alegria, Accion.Ninguna, 5)
            : new Respuesta(error, Animo.Tristeza, Accion.Ninguna, 8));
    }

    /// <summary>
    /// Completa en streaming: mete una burbuja vacía y la va llenando a medida que llegan los pedacitos.
    /// No usa el letra a letra de siempre: llega trocito a trocito y, encima, en plena charla.
    /// </summary>
    private async Task<bool> ResponderConIaAsync(string texto, Respuesta r)
    {
        // The AI is used only for messages the local assistant didn't understand, with `UsarIa` on
        // and no request in flight. Returning false lets `Enviar` show the local reply.
        if (!r.NoEntendio || !_isla.Datos.UsarIa || _pensando) return false;

        // This returns true even when not connected, so the invitation replaces the local reply.
        // The "Conectar Obmetro IA" suggestion is caught by Enviar.
        if (!Cuenta.Conectada)
        {
            AgregarBurbuja("Eso no lo sé yo sola, pero si conectas tu cuenta de Obmetro te lo respondo con Obmetro IA (gratis, con un límite al día).", false);
            // Puts the "Conectar Obmetro IA" suggestion first, which `Enviar` intercepts, followed
            // by the local suggestions.
            PonerSugerencias(["Conectar Obmetro IA", .. r.Sugerencias]);
            return true;
        }

        _pensando = true;
        // The user message goes into history before the request, so the request includes it.
        _historiaIa.Add(new MensajeIa(true, texto));
        var burbuja = AgregarBurbujaViva("Pensando…");
        CaraDesk.Poner(Animo.Concentracion, 220);
        try
        {
            var respuesta = await Cuenta.PreguntarAsync(_isla.Datos, _historiaIa,
                parcial => Dispatcher.Invoke(() => { burbuja.Text = parcial; ChatScroll.ScrollToEnd(); }));
            burbuja.Text = respuesta;
            _historiaIa.Add(new MensajeIa(false, respuesta));
            // Keeps only the last 40 messages; for example, 42 messages → the first 2 are removed.
            if (_historiaIa.Count > 40) _historiaIa.RemoveRange(0, _historiaIa.Count - 40);
            Reaccionar(new Respuesta(respuesta, Animo.Alegria, Accion.Ninguna, 5));
            // Lo que se dijo con IA tiene que oírse fuera de la ventana: si no, se perdía.
            _isla.Decir(new Respuesta(respuesta, Animo.Alegria, Accion.Ninguna, 5)
                { Breve = respuesta.Length > 60 ? "Te respondí en el chat" : null });
        }
        catch (InvalidOperationException ex)
        {
            // Removes the user message added before the request, so a failed turn leaves no trace
            // in history; the error text is shown in the bubble.
            _historiaIa.RemoveAt(_historiaIa.Count - 1);
            burbuja.Text = ex.Message;
            Reaccionar(new Respuesta(ex.Message, Animo.Tristeza, Accion.Ninguna, 5));
        }
        finally { _pensando = false; }
        // Returns true after success and after failure, so the local reply is never shown for an
        // AI turn.
        return true;
    }

    /// <summary>Burbuja viva: después se le va llenando con el texto que se va recibiendo.</summary>
    private TextBlock AgregarBurbujaViva(string texto)
    {
        // Shows its text at once and is not typed out; the caller overwrites it as chunks arrive.
        var caja = new TextBlock { Text = texto, TextWrapping = TextWrapping.Wrap, FontSize = 13, Foreground = Texto };
        var burbuja = new Border
        {
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(13, 8, 13, 9),
            MaxWidth = 380,
            Margin = new Thickness(0, 0, 0, 8),
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = new SolidColorBrush(Color.FromRgb(0x1c, 0x1c, 0x20)),
            Child = caja,
        };
        ChatMensajes.Children.Add(burbuja);
        // The automation id lets UI automation find the AI reply.
        AutomationProperties.SetAutomationId(caja, "respuesta-ia");
        ChatScroll.ScrollToEnd();
        return caja;
    }


    // ---------- Tareas de Mind ----------

    private async Task PintarTareasDeMindAsync(bool forzar = false)
    {
        // With the option off, the section is hidden without reading Mind, whatever the throttle
        // says.
        if (!_isla.Datos.TareasDeMind) { SeccionMind.Visibility = Visibility.Collapsed; return; }
        // Refrescar casi nunca toca, y leer Mind en cada vuelta pica el disco a lo tonto.
        if (!forzar && DateTime.Now - _tareasMindLeidas < TimeSpan.FromSeconds(30)) return;
        // The timestamp is set before the await, so another call within 30 seconds is skipped even
        // while this read is still running.
        _tareasMindLeidas = DateTime.Now;
        SeccionMind.Visibility = Visibility.Visible;
        ListaMind.Children.Clear();

        // When Mind isn't available, an invitation is shown and the button offers to find out
        // about it.
        if (!LectorDeMind.HayMind)
        {
            BotonAbrirMind.Content = "Conocer Mind";
            ListaMind.Children.Add(Vacio("Con Mind (gratis) escribes tus notas y sus casillas pendientes salen aquí."));
            return;
        }
        BotonAbrirMind.Content = "Abrir Mind";

        IReadOnlyList<TareaDeMind> tareas;
        try { tareas = await LectorDeMind.LeerAsync(); }
        catch (IOException) { tareas = []; } // el archivo está en uso en ese momento

        if (tareas.Count == 0)
        {
            ListaMind.Children.Add(Vacio("Ninguna casilla pendiente en tus notas de Mind."));
            return;
        }

        foreach (var t in tareas)
        {
            var b = new Border { Background = new SolidColorBrush(Color.FromRgb(0x13, 0x13, 0x16)), CornerRadius = new CornerRadius(12), Padding = new Thickness(14, 9, 14, 9), Margin = new Thickness(0, 0, 0, 6) };
            b.Child = new StackPanel
            {
                Children =
                {
                    new TextBlock { Text = t.Texto, FontSize = 13, Foreground = Texto, TextWrapping = TextWrapping.Wrap },
                    new TextBlock { Text = t.Pagina + " · " + t.Espacio, FontSize = 11, Foreground = new SolidColorBrush(Color.FromRgb(0x8a, 0x8f, 0x98)) },
                },
            };
            AutomationProperties.SetName(b, t.Texto);
            ListaMind.Children.Add(b);
        }
    }

    /// <summary>Abre Mind.</summary>
    private void AbrirMind_Click(object sender, RoutedEventArgs e) => LectorDeMind.Abrir();

    /// <summary>
    /// Ticks every second; the visibility handler in the constructor starts and stops it.
    /// </summary>
    private readonly DispatcherTimer _reloj = new() { Interval = TimeSpan.FromSeconds(1) };

    // ---------- Tecleo letra a letra, como cuando escribes en Word ----------
    // Ahora solo la respuesta nueva se escribe así; el resto del chat aparece de golpe.
    // La IA responde trocito a trocito y no usa esto: va llenando su burbuja por streaming
    // (ResponderConIaAsync) y no pasa por el tecleo.
    private readonly DispatcherTimer _tecleo = new() { Interval = TimeSpan.FromMilliseconds(16) };
    private readonly Random _azar = new();
    /// <summary>
    /// The bubble being typed, or null when idle.
    /// </summary>
    private TextBlock? _escribiendo;
    private string _completo = "";
    /// <summary>
    /// `_letras` counts the characters shown so far; `_paso` is how many are added per tick.
    /// </summary>
    private int _letras, _paso;
    /// <summary>
    /// Default focus length in minutes; `Duracion_Click` changes it.
    /// </summary>
    private int _minutosFoco = 25;

    /// <summary>
    /// The mascot window that supplies the data, assistant, saving and speech.
    /// </summary>
    private readonly MainWindow _isla;
    private readonly Dictionary<string, FrameworkElement> _vistas;

    public DeskWindow(MainWindow isla)
    {
        _isla = isla;
        // `_vistas` is built after `InitializeComponent`, because the named panels exist only from
        // then on.
        InitializeComponent();

        _vistas = new()
        {
            ["Inicio"] = VistaInicio,
            ["Chat"] = VistaChat,
            ["Tareas"] = VistaTareas,
            ["Habitos"] = VistaHabitos,
            ["Enfoque"] = VistaEnfoque,
            ["Pc"] = VistaPc,
            ["Ajustes"] = VistaAjustes,
        };

        // The greeting uses the assistant's reply to "hola" directly, without `Procesar`.
        var saludo = _isla.Asistente.Ejecutar("hola");
        AgregarBurbuja(saludo.Texto + " Puedes preguntarme sobre hábitos, enfoque o descanso, o pedirme cosas.", propia: false);
        PonerSugerencias(saludo.Sugerencias);

        _tecleo.Tick += (_, _) => AvanzarTecleo();
        _reloj.Tick += (_, _) => RefrescarVivo();
        IsVisibleChanged += (_, e) =>
        {
            // Each show repositions the window, repaints it fully and starts the clock; hiding
            // stops the clock, so no ticks run while hidden.
            if ((bool)e.NewValue) { Posicionar(); Refrescar(); _reloj.Start(); }
            else _reloj.Stop();
        };
    }

    private static readonly SolidColorBrush Lima = Pincel(0xa3, 0xe6, 0x35);
    private static readonly SolidColorBrush Tenue = Pincel(0x6c, 0x76, 0x86);
    private static readonly SolidColorBrush Texto = Pincel(0xe4, 0xe4, 0xe7);
    private static readonly SolidColorBrush Hueco = Pincel(0x26, 0x26, 0x2b);

    /// <summary>El cierre de verdad: salir de la app cierra también el escritorio.</summary>
    public void Terminar()
    {
        // The flag tells `Window_Closing` to let this close go through.
        _terminando = true;
        Close();
    }

    private bool _terminando;

    /// <summary>×/Esc solo esconden la ventana; si no, se perdería para siempre.</summary>
    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (_terminando) return;
        // Any other close is cancelled and the window is hidden, so it can be shown again later.
        e.Cancel = true;
        Hide();
    }

    private void Posicionar()
    {
        // Centred horizontally on the primary screen; Top is set to the mascot window's height
        // plus 8 pixels.
        Left = (SystemParameters.PrimaryScreenWidth - Width) / 2;
        Top = _isla.ActualHeight + 8;
    }

    /// <summary>Esc se escucha antes de que llegue a los campos, que se lo quedarían.</summary>
    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Handled here, so Esc hides the window even when a text field has focus.
        if (e.Key == Key.Escape) { Hide(); e.Handled = true; }
    }

    private void Cerrar_Click(object sender, RoutedEventArgs e) => Hide();
    /// <summary>
    /// Exits by closing the mascot window rather than this one.
    /// </summary>
    private void Salir_Click(object sender, RoutedEventArgs e) => _isla.Close();

    private void Arrastrar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // `DragMove` throws `InvalidOperationException` when the left button is no longer pressed;
        // it is caught, so such a click does nothing.
        try { DragMove(); } catch (InvalidOperationException) { }
    }
}
