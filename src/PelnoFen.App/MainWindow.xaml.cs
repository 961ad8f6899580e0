using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using PelnoFen.Core;

namespace PelnoFen.App;

/// <summary>
/// La mascota flotante, «la isla»: la cara de Obmetro arriba en el centro de la pantalla, lo que
/// dice, y su vida de cada segundo (avisos, mirar, charla, avisos de la PC, dormir y parpadear).
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>Sin tocar ratón ni teclado durante este rato, se duerme.</summary>
    private const int SegundosParaDormir = 300;

    private readonly Random _azar = new();
    private readonly DispatcherTimer _latido = new() { Interval = TimeSpan.FromSeconds(1) };
    private readonly bool _primeraVez;
    private DeskWindow? _escritorio;
    private RapidoWindow? _rapido;
    /// <summary>Cada Decir nuevo corta los pasos que quedaban del anterior.</summary>
    private int _turnoHabla;
    private bool _hablando;
    private DateTime? _dormidaDesde;
    private DateTime _caraHasta;
    private DateTime _proximaCharla;
    private DateTime _proximaLectura;
    private DateTime _ultimoAvisoPc;
    private string? _ultimoToque;

    public MainWindow()
    {
        RutaDatos = LeerRutaDatos(Environment.GetCommandLineArgs());
        _primeraVez = !File.Exists(RutaDatos);
        Datos = Datos.Cargar(RutaDatos);
        Asistente = new Asistente(Datos, () => DateTime.Now, _azar);
        InitializeComponent();
        Cara.AcentoCambiado += c => Isla.BorderBrush = new SolidColorBrush(c);
        Cara.Poner(Animo.Reposo, 0);
        Cara.PonerAccesorio(Datos.Accesorio);
        _latido.Tick += (_, _) => Latir();
    }

    public Datos Datos { get; }
    public Asistente Asistente { get; }

    /// <summary>El archivo de datos: el de siempre, o el que se dé con «--datos archivo».</summary>
    public string RutaDatos { get; }

    public bool SiempreVisible { get => Topmost; set => Topmost = value; }

    public bool AbreConWindows => InicioConWindows.Activo;

    /// <summary>Cómo está la mascota ahora, en pocas palabras (la cabecera del escritorio).</summary>
    public string Estado =>
        _dormidaDesde is not null ? "Durmiendo…"
        : Asistente.RestanteConcentracion is { } resta ? "En foco · quedan " + Comandos.Formato(resta)
        : _hablando ? "Hablando contigo" : "Despierta y atenta";

    private static string LeerRutaDatos(string[] args)
    {
        var i = Array.FindIndex(args, a => a.Equals("--datos", StringComparison.OrdinalIgnoreCase));
        return i >= 0 && i + 1 < args.Length
            ? Path.GetFullPath(args[i + 1])
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PelnoFen", "datos.json");
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        if (_primeraVez) new NombreWindow(Datos) { Owner = this }.ShowDialog();
        var ahora = Asistente.Ahora;
        var hola = Asistente.Bienvenida();
        var luego = Vida.AlAbrir(Datos, ahora, _azar);
        Guardar();
        Decir(hola with { Luego = [.. hola.Luego, .. luego] });
        _latido.Start();
    }

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        Left = (SystemParameters.PrimaryScreenWidth - ActualWidth) / 2;
        Top = 0;
    }

    private void Window_Closing(object? sender, CancelEventArgs e)
    {
        _latido.Stop();
        Guardar();
        _escritorio?.Terminar();
    }

    public void Guardar()
    {
        try { Datos.Guardar(RutaDatos); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { } // se guarda en el siguiente cambio
    }

    // ---------- Lo que dice ----------

    /// <summary>
    /// Dice la respuesta (su Breve o su texto) con su cara, durante sus segundos, y después cada
    /// paso de Luego. Con Girar mira hacia un lado; una pregunta abre la ventana rápida sin robar el foco.
    /// </summary>
    public async void Decir(Respuesta r)
    {
        var turno = ++_turnoHabla;
        if (Datos.Sonidos && !r.Silencioso) Sonido.Suave();
        if (r.PideRespuesta) AbrirRapido(suave: true);
        foreach (var paso in new[] { r }.Concat(r.Luego))
        {
            var texto = paso.Breve ?? paso.Texto;
            if (texto.Length == 0 && paso.Accion != Accion.Girar) continue;
            _dormidaDesde = null;
            _hablando = true;
            Globo.Text = texto;
            Globo.Visibility = texto.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
            Cara.Poner(paso.Animo);
            Cara.Mirar(paso.Accion == Accion.Girar ? 0.9 : 0, 0);
            await Task.Delay(TimeSpan.FromSeconds(paso.TiempoAviso));
            if (turno != _turnoHabla) return;
        }
        _hablando = false;
        Globo.Visibility = Visibility.Collapsed;
        Reposar();
    }

    /// <summary>La cara de cuando no dice nada: dormida, en foco o en reposo.</summary>
    private void Reposar()
    {
        Cara.Poner(_dormidaDesde is not null ? Animo.Sueno
            : Asistente.FinConcentracion is null ? Animo.Reposo : Animo.Concentracion);
        Cara.Mirar(0, 0);
    }

    /// <summary>Mientras se le escribe, presta atención un momento (y se despierta).</summary>
    public void Atender()
    {
        _dormidaDesde = null;
        if (_hablando) return;
        Cara.Poner(Animo.Escucha);
        Cara.Mirar(0, 0.6);
        _caraHasta = DateTime.Now.AddSeconds(3);
    }

    public void PonerAccesorio(string? id) => Cara.PonerAccesorio(id);

    // ---------- Lo que se le pide ----------

    /// <summary>
    /// Una orden escrita: la contesta el Asistente y aquí se hace lo que pide su Accion
    /// (leer la PC, ordenar el escritorio, abrirse o no con Windows). Se guarda después.
    /// </summary>
    public async Task<Respuesta> Procesar(string texto)
    {
        var r = Asistente.Ejecutar(texto);
        r = r.Accion switch
        {
            Accion.Estado => await LeerPc(r),
            Accion.Ordenar => Ordenar(r),
            Accion.AbrirConWindows => PonerInicioConWindows(true),
            Accion.NoAbrirConWindows => PonerInicioConWindows(false),
            _ => r,
        };
        Guardar();
        return r;
    }

    private static async Task<Respuesta> LeerPc(Respuesta r)
    {
        try
        {
            var l = await Sistema.LeerAsync();
            return r with { Texto = l.ToString(), Animo = l.Exigido ? Animo.Sorpresa : Animo.Escucha, TiempoAviso = 8 };
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return r with { Texto = "No pude leer el estado de la PC.", Animo = Animo.Tristeza };
        }
    }

    /// <summary>Planifica el escritorio, enseña el plan y solo lo aplica si se acepta.</summary>
    private Respuesta Ordenar(Respuesta r)
    {
        var plan = Escritorio.Planificar(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
        if (plan.Count == 0) return r with { Texto = "Tu escritorio ya está en orden: no hay archivos sueltos." };
        var informe = string.Join("\n", Escritorio.PorCategoria(plan)
            .Select(g => $"• {g.Key}: {Entrenador.Plural(g.Count(), "archivo", "archivos")}"));
        if (MessageBox.Show($"Esto iría a la carpeta «{Escritorio.CarpetaDestino}» de tu escritorio:\n\n{informe}\n\n¿Lo ordeno?",
                "Obmetro · ordenar", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return r with { Texto = "Vale, no toco nada.", Animo = Animo.Reposo };
        var movidos = Escritorio.Aplicar(plan);
        return r with { Texto = $"Listo: moví {Entrenador.Plural(movidos, "archivo", "archivos")} a «{Escritorio.CarpetaDestino}».", Animo = Animo.Alegria, TiempoAviso = 7 };
    }

    public Respuesta PonerInicioConWindows(bool activo)
    {
        InicioConWindows.Poner(activo);
        return activo
            ? new Respuesta("Listo: me abro al encender Windows.", Animo.Alegria)
            : new Respuesta("Vale, ya no me abro al encender Windows.", Animo.Reposo);
    }

    public void MarcarHabito(Guid id)
    {
        var r = Asistente.MarcarHabito(id);
        Guardar();
        Decir(r);
    }

    // ---------- Clics ----------

    private void Isla_Click(object sender, MouseButtonEventArgs e)
    {
        var r = Entrenador.Toque(Datos, Asistente.Ahora, _azar, _ultimoToque);
        _ultimoToque = r.Texto;
        Decir(r);
        AbrirRapido(suave: false);
    }

    private void AbrirRapido(bool suave)
    {
        if (_rapido is { IsVisible: true })
        {
            _rapido.MostrarPregunta();
            if (!suave) _rapido.Activate();
            return;
        }
        _rapido = new RapidoWindow(this, suave) { Owner = this };
        _rapido.Show();
    }

    /// <summary>Abre el escritorio en la vista que lleva el menú en su Tag.</summary>
    private void Escritorio_Click(object sender, RoutedEventArgs e)
    {
        _escritorio ??= new DeskWindow(this);
        _escritorio.Show();
        _escritorio.Activate();
        _escritorio.IrA((string)((FrameworkElement)sender).Tag);
    }

    private void Salir_Click(object sender, RoutedEventArgs e) => Close();

    // ---------- Cada segundo ----------

    private async void Latir()
    {
        var ahora = Asistente.Ahora;
        var avisos = Asistente.Tick();
        if (avisos.Count > 0)
        {
            Guardar();
            Decir(avisos[0] with { Luego = [.. avisos[0].Luego, .. avisos.Skip(1)] });
        }

        var inactivo = VentanaActiva.SegundosInactivo();
        if (Datos.Observar && VentanaActiva.Leer() is { Proceso: { } proceso } activa
            && Asistente.Mirar(proceso, activa.Titulo ?? "", inactivo) is { } comentario)
            Decir(comentario);

        // Dormir cuando nadie toca nada, y despertar al volver.
        if (_dormidaDesde is { } desde)
        {
            if (inactivo < 5)
            {
                _dormidaDesde = null;
                Decir(Entrenador.AlDespertar(ahora, ahora - desde, _azar));
            }
            return;
        }
        if (inactivo >= SegundosParaDormir && !_hablando && Asistente.FinConcentracion is null)
        {
            _dormidaDesde = ahora;
            Cara.Poner(Animo.Sueno, 600);
            return;
        }

        if (!_hablando && _caraHasta != default && ahora >= _caraHasta)
        {
            _caraHasta = default;
            Reposar();
        }
        if (!_hablando && _azar.Next(4) == 0) Cara.Parpadear();

        // La charla por su cuenta, cada pocos minutos.
        if (Datos.Charla && !_hablando && ahora >= _proximaCharla)
        {
            if (_proximaCharla != default && Entrenador.Espontaneo(Datos, ahora, _azar) is { } acto)
            {
                Guardar();
                Decir(acto);
            }
            _proximaCharla = ahora.AddMinutes(3 + _azar.Next(6));
        }

        // La PC, una vez por minuto: si va exigida lo dice, bajito y como mucho cada media hora.
        if (Datos.AvisosPc && ahora >= _proximaLectura)
        {
            _proximaLectura = ahora.AddMinutes(1);
            try
            {
                var l = await Sistema.LeerAsync();
                if (l.Exigido && !_hablando && ahora - _ultimoAvisoPc >= TimeSpan.FromMinutes(30))
                {
                    _ultimoAvisoPc = ahora;
                    Decir(new Respuesta($"Uf, tu PC va muy cargada: {l}", Animo.Sorpresa, Accion.Ninguna, 8)
                        { Breve = $"PC cargada: CPU {l.Cpu}% · RAM {l.Ram}%", Silencioso = true });
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException) { }
        }
    }
}
