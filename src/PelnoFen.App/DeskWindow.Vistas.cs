/*
 * Builds and repaints the desktop window's views from the data and assistant owned by the mascot
 * window `_isla`. Navigation radio buttons decide which panel in `_vistas` is visible. `Refrescar`
 * rebuilds the task and habit rows, toggle colours and memory text, while `RefrescarVivo` updates
 * counters, the face and the focus clock on every timer tick. Actions from rows, text fields and
 * buttons go through `_isla.Procesar` or the assistant, and `Aplicar` then reacts on the face, has
 * the mascot speak, saves and repaints. Chat replies are typed out gradually by a timer unless the
 * AI path in `ResponderConIaAsync` takes over.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using PelnoFen.Core;

namespace PelnoFen.App;

// Las vistas del escritorio: navegación, repintado, filas, chat, foco, Mi PC y ajustes.
public partial class DeskWindow
{
    /// <summary>
    /// Moment when a temporary face mood ends; `default` means no mood is pending. `RefrescarVivo`
    /// checks it on every tick and restores the resting face once it has passed.
    /// </summary>
    private DateTime _caraHasta;
    /// <summary>
    /// Becomes true once the user gets an answer in Inicio. From then on `Refrescar` stops
    /// overwriting `RespuestaInicio` with idle chatter.
    /// </summary>
    private bool _respondioInicio;

    private void Nav_Checked(object sender, RoutedEventArgs e)
    {
        // Guards against calls that arrive before the constructor fills `_vistas`, which only
        // happens after `InitializeComponent`.
        if (_vistas is null) return;
        // The radio button's Tag must match a key of `_vistas`, such as "Chat".
        MostrarVista((string)((RadioButton)sender).Tag);
    }

    private void MostrarVista(string nombre)
    {
        // The named view becomes visible and all others collapse; an unknown name collapses every
        // view.
        foreach (var (tag, vista) in _vistas) vista.Visibility = tag == nombre ? Visibility.Visible : Visibility.Collapsed;
        if (nombre == "Ajustes") VistaAjustes.ScrollToTop();
        // Fire-and-forget refresh of the PC readings; `ActualizarPc` turns read errors into a
        // message itself.
        if (nombre == "Pc") _ = ActualizarPc();
        if (nombre == "Chat") CampoChat.Focus();
        if (nombre == "Tareas")
        {
            CampoTarea.Focus();
            // Passing true bypasses the 30-second throttle so the Mind list is reread each time
            // the view opens.
            _ = PintarTareasDeMindAsync(true);
        }
        if (nombre == "Habitos") CampoHabito.Focus();
    }

    /// <summary>Abre la vista indicada; lo usan los atajos de Inicio y la mascota.</summary>
    public void IrA(string nombre)
    {
        // Searches the whole logical tree for radio buttons with this Tag and checks them. That
        // raises `Nav_Checked`, so a shortcut follows the same path as a click.
        foreach (var r in Descendientes(this).OfType<RadioButton>().Where(r => (string)r.Tag == nombre)) r.IsChecked = true;
    }

    /// <summary>
    /// Lazy depth-first walk of the logical tree, yielding each parent before its children;
    /// elements that exist only in the visual tree are not visited.
    /// </summary>
    private static IEnumerable<DependencyObject> Descendientes(DependencyObject raiz)
    {
        foreach (var hijo in LogicalTreeHelper.GetChildren(raiz).OfType<DependencyObject>())
        {
            yield return hijo;
            foreach (var nieto in Descendientes(hijo)) yield return nieto;
        }
    }

    /// <summary>Se repinta al abrir y tras cada cambio (marcar, borrar, vaciar…).</summary>
    public void Refrescar()
    {
        // Computed once so every habit check in this pass uses the same date, even near midnight.
        var hoy = DateOnly.FromDateTime(DateTime.Now);
        var datos = _isla.Datos;
        // Counters are updated here too, so they match a change at once without waiting for the
        // one-second timer.
        RefrescarVivo();

        // Tareas: lo pendiente arriba y, debajo, las últimas hechas.
        var activas = datos.Tareas.Where(t => !t.Hecha).ToList();
        // Takes the last six completed tasks in list order, then reverses them so the final one
        // shows first. For example, done tasks A, B, C appear as C, B, A.
        var hechas = datos.Tareas.Where(t => t.Hecha).TakeLast(6).Reverse().ToList();
        SubTareas.Text = activas.Count > 0 ? $"{activas.Count} por hacer" : "Todo al día";
        ListaTareas.Children.Clear();
        if (datos.Tareas.Count == 0) ListaTareas.Children.Add(Vacio("Aún no hay tareas. Escribe una arriba y pulsa Enter."));

        foreach (var t in activas)
            ListaTareas.Children.Add(Fila(t.Texto, false, () => _isla.Asistente.CompletarTarea(t.Id), () => _isla.Asistente.BorrarTarea(t.Id)));
        foreach (var t in hechas)
            ListaTareas.Children.Add(Fila(t.Texto, true, null, () => _isla.Asistente.BorrarTarea(t.Id)));

        // Hábitos.
        var hoyCumplidos = datos.Habitos.Count(h => h.HechoHoy(hoy));
        SubHabitos.Text = datos.Habitos.Count > 0 ? $"{hoyCumplidos} de {datos.Habitos.Count} hoy" : "Crea tu primer hábito";
        ListaHabitos.Children.Clear();
        if (datos.Habitos.Count == 0) ListaHabitos.Children.Add(Vacio("Aún no hay hábitos. Prueba con «beber agua»."));
        foreach (var h in datos.Habitos) ListaHabitos.Children.Add(FilaHabito(h, hoy));

        BotonSiempre.Background = _isla.SiempreVisible ? Lima : Brushes.Transparent;
        BotonAvisos.Background = datos.Avisos ? Lima : Brushes.Transparent;
        BotonObservar.Background = datos.Observar ? Lima : Brushes.Transparent;
        PintarVida(datos);
        // `RevisarArmario` may unlock accessories and save. It runs before `PintarArmario` so new
        // items already appear unlocked in this repaint.
        RevisarArmario();
        PintarArmario(datos);
        CaraDesk.PonerAccesorio(datos.Accesorio);
        // Called without forcing, so the Mind list is reread at most every 30 seconds.
        if (VistaTareas.Visibility == Visibility.Visible) _ = PintarTareasDeMindAsync();
        BotonInicio.Background = _isla.AbreConWindows ? Lima : Brushes.Transparent;
        NombreDesk.Text = datos.NombreMascota;
        CampoChat.Tag = "Escribe a " + datos.NombreMascota + "…";
        // Skipped while the field has keyboard focus, so a repaint doesn't overwrite a name the
        // user is still typing.
        if (!CampoNombreMascota.IsKeyboardFocused) CampoNombreMascota.Text = datos.NombreMascota;
        RutaDatos.Text = _isla.RutaDatos;
        // Memoria del compañero: tu nombre, tus notas y las horas habituales de tus hábitos.
        var habitosUso = datos.Habitos.Count(h => h.HoraHabitual() is not null);
        MemoriaTexto.Text = (datos.Nombre is { Length: > 0 } ? $"Te llamas {datos.Nombre}. " : "Aún no sé tu nombre: dime «me llamo…» en el chat. ")
            + "Guardo " + Entrenador.Plural(datos.Notas.Count, "nota", "notas") + " tuyas"
            + (habitosUso > 0 ? $" y ya sé a qué hora sueles hacer {Entrenador.Plural(habitosUso, "hábito", "hábitos")}." : ".")
            + " Todo se queda en este equipo.";

        // Charla: solo hasta que se responda algo en Inicio, para no pisar esa respuesta.
        if (!_respondioInicio) RespuestaInicio.Text = _isla.Asistente.Siguiente().Texto;
    }

    /// <summary>Fichas, insignia, cara y reloj de foco. Corre cada segundo mientras la ventana está visible.</summary>
    private void RefrescarVivo()
    {
        var hoy = DateOnly.FromDateTime(DateTime.Now);
        var datos = _isla.Datos;
        var pendientes = datos.Tareas.Count(t => !t.Hecha);
        FichaHabitos.Text = datos.Habitos.Count == 0 ? "—" : $"{datos.Habitos.Count(h => h.HechoHoy(hoy))}/{datos.Habitos.Count}";
        FichaTareas.Text = pendientes.ToString();
        FichaAvisos.Text = datos.Recordatorios.Count == 0 ? "—" : datos.Recordatorios.Count.ToString();
        // An empty string hides the badge when nothing is pending.
        InsigniaTareas.Text = pendientes == 0 ? "" : pendientes.ToString();

        EstadoTexto.Text = _isla.Estado;
        // `Next(4)` returns 0 to 3, so about one tick in four blinks, roughly every four seconds
        // on average.
        if (_azar.Next(4) == 0) CaraDesk.Parpadear();
        // When the temporary mood expires, the face goes to Concentracion if a focus session
        // is running, otherwise Reposo.
        if (_caraHasta != default && DateTime.Now >= _caraHasta)
        {
            // Reset first so the mood is restored only once per expiry.
            _caraHasta = default;
            CaraDesk.Poner(_isla.Asistente.FinConcentracion is null ? Animo.Reposo : Animo.Concentracion, 220);
        }

        if (_isla.Asistente.RestanteConcentracion is { } resta)
        {
            // Minutes come from `TotalMinutes`, so sessions over an hour don't wrap. For example,
            // 1 h 15 min 5 s shows as "75:05".
            RelojFoco.Text = $"{(int)resta.TotalMinutes:00}:{resta.Seconds:00}";
            EstadoFoco.Text = "En foco. Sin distracciones";
            BotonFoco.Content = "Detener";
            OpcionesFoco.Visibility = Visibility.Collapsed;
        }
        else
        {
            // With no session running, the clock shows the chosen length, such as 25 → "25:00".
            RelojFoco.Text = $"{_minutosFoco:00}:00";
            EstadoFoco.Text = "Elige cuánto tiempo";
            BotonFoco.Content = "Iniciar";
            OpcionesFoco.Visibility = Visibility.Visible;
            // Highlights the option whose Tag text equals the chosen minutes, for example "25".
            // Every child of `OpcionesFoco` must be a Button, or the foreach cast throws.
            foreach (Button b in OpcionesFoco.Children) b.Foreground = (string)b.Tag == _minutosFoco.ToString() ? Lima : Pincel(0xd4, 0xd4, 0xd8);
        }
    }

    /// <summary>
    /// Freezing makes the brush immutable and shareable across elements; the static brush fields
    /// are built through here.
    /// </summary>
    private static SolidColorBrush Pincel(byte r, byte g, byte b) { var x = new SolidColorBrush(Color.FromRgb(r, g, b)); x.Freeze(); return x; }

    private static TextBlock Vacio(string texto) => new()
    {
        Text = texto,
        Foreground = Tenue,
        FontSize = 12,
        TextWrapping = TextWrapping.Wrap,
        Margin = new Thickness(2, 0, 0, 6),
    };

    /// <summary>
    /// Relies on the "Check" style resource; `FindResource` throws if it's missing. A filled
    /// background marks the item as done.
    /// </summary>
    private Button Circulo(bool hecho) =>
        new() { Style = (Style)FindResource("Check"), Background = hecho ? Lima : Brushes.Transparent, VerticalAlignment = VerticalAlignment.Center };

    /// <summary>Menú contextual con una sola opción: «Eliminar».</summary>
    private static ContextMenu MenuEliminar(Action eliminar)
    {
        var m = new MenuItem { Header = "Eliminar" };
        m.Click += (_, _) => eliminar();
        return new ContextMenu { Items = { m } };
    }

    /// <summary>Si el hábito ya tiene historial, pregunta antes de borrarlo.</summary>
    private void EliminarHabito(Habito h)
    {
        // Asks only when the habit has at least one recorded day; a habit with no history is
        // deleted at once. Any answer but Yes cancels.
        if (h.Dias.Count > 0
            && MessageBox.Show(this,
                $"¿Eliminar el hábito «{h.Texto}»?\n\nSe pierde su historial ({Entrenador.Plural(h.Dias.Count, "día cumplido", "días cumplidos")}).",
                "Obmetro · eliminar hábito", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;
        Aplicar(_isla.Asistente.BorrarHabito(h.Id));
    }

    private Grid Fila(string texto, bool hecho, Func<Respuesta>? accion, Func<Respuesta> eliminar)
    {
        // The transparent background makes the whole row hit-testable, so right-clicking a gap
        // still opens the menu. Deleting goes through `Aplicar`, which saves and repaints.
        var fila = new Grid { Margin = new Thickness(0, 0, 0, 9), Background = Brushes.Transparent, ContextMenu = MenuEliminar(() => Aplicar(eliminar())) };
        fila.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var circulo = Circulo(hecho);
        // When `accion` is null, the circle gets no handler.
        if (accion is not null) circulo.Click += (_, _) => Aplicar(accion());
        fila.Children.Add(circulo);

        var etiqueta = new TextBlock
        {
            Text = texto,
            Margin = new Thickness(12, 0, 0, 0),
            FontSize = 13,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Foreground = hecho ? Tenue : Texto,
            TextDecorations = hecho ? TextDecorations.Strikethrough : null,
        };
        Grid.SetColumn(etiqueta, 1);
        fila.Children.Add(etiqueta);
        return fila;
    }

    private Grid FilaHabito(Habito h, DateOnly hoy)
    {
        // Computed once, for both the circle's look and whether it gets a handler.
        bool hecho = h.HechoHoy(hoy);
        var fila = new Grid { Margin = new Thickness(0, 0, 0, 12), Background = Brushes.Transparent, ContextMenu = MenuEliminar(() => EliminarHabito(h)) };
        fila.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        fila.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var circulo = Circulo(hecho);
        // A habit already done today gets no handler, so it can't be unmarked from here.
        if (!hecho) circulo.Click += (_, _) => Aplicar(_isla.Asistente.MarcarHabito(h.Id));
        fila.Children.Add(circulo);

        int racha = h.Racha(hoy);
        var textos = new StackPanel { Margin = new Thickness(12, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        textos.Children.Add(new TextBlock { Text = h.Texto, FontSize = 13, Foreground = Texto, TextTrimming = TextTrimming.CharacterEllipsis });
        // For example, 1 → "racha de 1 día", 3 → "racha de 3 días", 0 → "sin racha".
        var detalle = racha != 0 ? $"racha de {racha} día{(racha == 1 ? "" : "s")}" : "sin racha";
        if (h.HoraHabitual() is { } hora) detalle += " · sueles hacerlo a las " + Entrenador.Hora(hora);
        textos.Children.Add(new TextBlock { Text = detalle, FontSize = 10, Foreground = Tenue });
        Grid.SetColumn(textos, 1);
        fila.Children.Add(textos);

        // La última semana, de más antiguo a hoy.
        var semana = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // Counting i from 6 down to 0 gives seven dots, today minus 6 on the left and today on the
        // right. `HechoHoy` is reused with earlier dates.
        for (int i = 6; i >= 0; i--)
            semana.Children.Add(new Ellipse { Width = 9, Height = 9, Margin = new Thickness(3, 0, 0, 0), Fill = h.HechoHoy(hoy.AddDays(-i)) ? Lima : Hueco });
        Grid.SetColumn(semana, 2);
        fila.Children.Add(semana);
        return fila;
    }

    /// <summary>
    /// Order matters: face reaction, then the mascot speaks, then save, then repaint, so the
    /// repaint shows the saved state.
    /// </summary>
    private void Aplicar(Respuesta r)
    {
        Reaccionar(r);
        _isla.Decir(r);
        _isla.Guardar();
        Refrescar();
    }

    private async void Campo_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        var campo = (TextBox)sender;
        var texto = campo.Text.Trim();
        if (texto.Length == 0) return;
        // Cleared before any await. A repeated Enter during processing then finds an empty field
        // and stops at the length check.
        campo.Clear();
        e.Handled = true;

        // Task and habit fields prefix a command word so the shared parser creates the item;
        // "comprar pan" becomes "tarea comprar pan". Any other field falls through to the Inicio
        // answer.
        if (campo == CampoTarea) Aplicar(await _isla.Procesar("tarea " + texto));
        else if (campo == CampoHabito) Aplicar(await _isla.Procesar("hábito " + texto));
        else if (campo == CampoChat) await Enviar(texto);
        else await ResponderEnInicio(texto);
    }

    private async Task ResponderEnInicio(string texto)
    {
        var r = await _isla.Procesar(texto);
        // Set before writing the answer, so the `Refrescar` below doesn't replace it with idle
        // chatter.
        _respondioInicio = true;
        RespuestaInicio.Text = r.Texto;
        Reaccionar(r);
        _isla.Decir(r);
        Refrescar();
    }

    /// <summary>Mientras se escribe, la mascota presta atención un momento.</summary>
    private void Campo_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Clearing a field, as `Campo_KeyDown` does, also raises TextChanged; this check keeps
        // that from triggering the listening face.
        if (((TextBox)sender).Text.Length == 0) return;
        CaraDesk.Poner(Animo.Escucha, 220);
        // After three seconds `RefrescarVivo` restores the resting or focus face.
        _caraHasta = DateTime.Now.AddSeconds(3);
        _isla.Atender();
    }

    public async Task Enviar(string texto)
    {
        // This exact text is the suggestion `ResponderConIaAsync` offers. Instead of being sent,
        // it opens Ajustes and starts the account connection.
        if (texto == "Conectar Obmetro IA")
        {
            IrA("Ajustes");
            Cuenta_Click(this, new RoutedEventArgs());
            return;
        }

        IrA("Chat");
        AgregarBurbuja(texto, propia: true);
        ChatSugerencias.Children.Clear();
        // The local assistant always processes the message first; the AI is consulted only when
        // that reply shows the message wasn't understood.
        var r = await _isla.Procesar(texto);
        // When the AI path handled the turn, including the invitation to connect, the local
        // reply's bubble, suggestions and speech are skipped.
        if (await ResponderConIaAsync(texto, r))
        {
            Refrescar();
            CampoChat.Focus();
            return;
        }

        // An empty reply still shows "Hecho", so each message gets an answer bubble.
        AgregarBurbuja(r.Texto.Length > 0 ? r.Texto : "Hecho", propia: false);
        PonerSugerencias(r.Sugerencias);
        Reaccionar(r);
        _isla.Decir(r);
        Refrescar();
        CampoChat.Focus();
    }

    private void PonerSugerencias(IReadOnlyList<string> sugerencias)
    {
        ChatSugerencias.Children.Clear();
        foreach (var s in sugerencias)
        {
            var b = new Button { Style = (Style)FindResource("Pastilla"), Content = s, Margin = new Thickness(0, 0, 8, 8) };
            // Each suggestion re-enters `Enviar` with its own text, so it behaves exactly like a
            // typed message.
            b.Click += async (_, _) => await Enviar(s);
            ChatSugerencias.Children.Add(b);
        }
    }

    private void Reaccionar(Respuesta r)
    {
        CaraDesk.Poner(r.Animo, 220);
        // After four seconds, the expiry check in `RefrescarVivo` restores the default face.
        _caraHasta = DateTime.Now.AddSeconds(4);
    }

    private void Teclear(TextBlock destino, string texto)
    {
        // Finishing any typing in progress writes the previous reply out in full, so only one
        // bubble types at a time.
        TerminarTecleo();
        _escribiendo = destino;
        _completo = texto;
        _letras = 0;
        // The step grows with length so long replies finish in about 35 ticks, with at least 2
        // characters per tick. For example, 700 characters → 20 per tick, about 0.56 s at 16 ms
        // per tick; 40 characters → 2 per tick, 20 ticks.
        _paso = Math.Max(2, texto.Length / 35);
        _tecleo.Start();
    }

    private void AvanzarTecleo()
    {
        if (_escribiendo is null) { _tecleo.Stop(); return; }
        // Clamped so `Substring` never runs past the end of the text.
        _letras = Math.Min(_completo.Length, _letras + _paso);
        _escribiendo.Text = _completo.Substring(0, _letras);
        ChatScroll.ScrollToEnd();
        // On the last step `TerminarTecleo` stops the timer and clears `_escribiendo`.
        if (_letras >= _completo.Length) TerminarTecleo();
    }

    /// <summary>Deja el texto entero de golpe en la burbuja que se estaba escribiendo.</summary>
    private void TerminarTecleo()
    {
        _tecleo.Stop();
        if (_escribiendo is not null) _escribiendo.Text = _completo;
        _escribiendo = null;
    }

    private void AgregarBurbuja(string texto, bool propia)
    {
        // The user's own messages show their text at once; replies start empty and are filled in
        // by `Teclear`.
        var caja = new TextBlock { Text = propia ? texto : "", TextWrapping = TextWrapping.Wrap, FontSize = 13, Foreground = propia ? Pincel(0x10, 0x10, 0x10) : Texto };
        var burbuja = new Border
        {
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(13, 8, 13, 9),
            MaxWidth = 380,
            Margin = new Thickness(0, 0, 0, 8),
            HorizontalAlignment = propia ? HorizontalAlignment.Right : HorizontalAlignment.Left,
            Background = propia ? Lima : Pincel(0x1c, 0x1c, 0x20),
            Child = caja,
        };
        ChatMensajes.Children.Add(burbuja);
        // Keeps at most 200 bubbles by dropping the oldest.
        if (ChatMensajes.Children.Count > 200) ChatMensajes.Children.RemoveAt(0);
        if (!propia) Teclear(caja, texto);
        ChatScroll.ScrollToEnd();
    }

    private async void Atajo_Click(object sender, RoutedEventArgs e)
    {
        // The button Tag picks the action; unknown tags do nothing.
        switch ((string)((Button)sender).Tag)
        {
            case "tarea": IrA("Tareas"); break;
            case "foco": IrA("Enfoque"); break;
            case "pc": IrA("Pc"); break;
            case "actualizar": await ActualizarPc(); break;
            case "progreso": await ResponderEnInicio("¿cómo voy?"); break;
            case "memoria": await Enviar("¿Qué sabes de mí?"); break;
            case "ordenar":
                // The result of "ordenar" is shown in both the PC and Inicio answer areas before
                // `Aplicar` saves and repaints.
                var r = await _isla.Procesar("ordenar");
                RespuestaPc.Text = r.Texto;
                RespuestaInicio.Text = r.Texto;
                Aplicar(r);
                break;
        }
    }

    private void Duracion_Click(object sender, RoutedEventArgs e)
    {
        // The Tag must be an integer string, or `int.Parse` throws. The immediate repaint moves
        // the highlight and resets the clock text.
        _minutosFoco = int.Parse((string)((Button)sender).Tag);
        RefrescarVivo();
    }

    /// <summary>«Iniciar» arranca un foco de los minutos elegidos y «Detener» para el que corre, por la mascota.</summary>
    private async void Foco_Click(object sender, RoutedEventArgs e) =>
        Aplicar(await _isla.Procesar(_isla.Asistente.FinConcentracion is null ? $"concentración {_minutosFoco}" : "detener"));

    private async Task ActualizarPc()
    {
        try
        {
            // Only IO, access and argument exceptions become the message below; in that case the
            // bars keep their previous values.
            var l = await Sistema.LeerAsync();
            BarCpu.Value = l.Cpu;
            TxtCpu.Text = $"{l.Cpu}%";
            BarRam.Value = l.Ram;
            TxtRam.Text = $"{l.Ram}%";
            EtiquetaDisco.Text = "Disco " + l.Unidad;
            BarDisco.Value = l.UsoDisco;
            // Free space is shown without decimals, so 12.6 shows as "13 GB libres".
            TxtDisco.Text = $"{l.LibreGb:0} GB libres";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            RespuestaPc.Text = "No pude leer el estado de la PC.";
        }
    }

    private void Avisos_Click(object sender, RoutedEventArgs e)
    {
        // Only this button's colour is updated and the data saved, with no full repaint.
        _isla.Datos.Avisos = !_isla.Datos.Avisos;
        BotonAvisos.Background = _isla.Datos.Avisos ? Lima : Brushes.Transparent;
        _isla.Guardar();
    }

    /// <summary>Al dejar de observar se borra lo que se había anotado del uso.</summary>
    private void Observar_Click(object sender, RoutedEventArgs e)
    {
        _isla.Datos.Observar = !_isla.Datos.Observar;
        // Turning observation off clears the recorded usage, so turning it back on starts empty.
        if (!_isla.Datos.Observar) _isla.Datos.Uso.Clear();
        BotonObservar.Background = _isla.Datos.Observar ? Lima : Brushes.Transparent;
        _isla.Guardar();
    }

    private void PintarVida(Datos datos)
    {
        BotonCharla.Background = datos.Charla ? Lima : Brushes.Transparent;
        BotonPreguntas.Background = datos.Preguntas ? Lima : Brushes.Transparent;
        BotonAvisosPc.Background = datos.AvisosPc ? Lima : Brushes.Transparent;
        BotonSonidos.Background = datos.Sonidos ? Lima : Brushes.Transparent;
        PintarCuenta(datos);
    }

    private void Vida_Click(object sender, RoutedEventArgs e)
    {
        var d = _isla.Datos;
        switch ((sender as FrameworkElement)?.Tag as string)
        {
            case "Charla":
                d.Charla = !d.Charla;
                break;
            case "Preguntas":
                d.Preguntas = !d.Preguntas;
                // Turning questions off also drops any pending question, so it isn't asked later.
                if (!d.Preguntas) d.PreguntaPendiente = null;
                break;
            case "AvisosPc":
                d.AvisosPc = !d.AvisosPc;
                break;
            case "UsarIa":
                d.UsarIa = !d.UsarIa;
                break;
            case "TareasDeMind":
                d.TareasDeMind = !d.TareasDeMind;
                // Rereads Mind at once, bypassing the throttle; when the option is turned off,
                // this hides the section.
                _ = PintarTareasDeMindAsync(true);
                break;
            case "Sonidos":
                d.Sonidos = !d.Sonidos;
                // A sound plays only when sounds are turned on, as an audible confirmation.
                if (d.Sonidos) Sonido.Suave();
                break;
        }
        PintarVida(d);
        _isla.Guardar();
    }

    private void Inicio_Click(object sender, RoutedEventArgs e)
    {
        // Passes the opposite of the current state. The button colour then reads `AbreConWindows`
        // again, so it shows the state after the call.
        var r = _isla.PonerInicioConWindows(!_isla.AbreConWindows);
        BotonInicio.Background = _isla.AbreConWindows ? Lima : Brushes.Transparent;
        _isla.Decir(r);
    }

    private void NombreMascota_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        GuardarNombreMascota();
        e.Handled = true;
    }

    /// <summary>
    /// Saving on both Enter and focus loss is harmless, because an unchanged name returns early.
    /// </summary>
    private void NombreMascota_LostFocus(object sender, RoutedEventArgs e) => GuardarNombreMascota();

    private void GuardarNombreMascota()
    {
        var nombre = CampoNombreMascota.Text.Trim();
        // An empty name falls back to "Obmetro".
        if (nombre.Length == 0) nombre = "Obmetro";
        // An unchanged name is neither saved nor announced.
        if (nombre == _isla.Datos.NombreMascota) return;
        _isla.Datos.NombreMascota = nombre;
        _isla.Guardar();
        // Updates the header and chat placeholder; the field keeps its text, because `Refrescar`
        // skips it while it has focus.
        Refrescar();
        _isla.Decir(new Respuesta("¡Ahora soy " + nombre + "!", Animo.Alegria, Accion.Ninguna, 5));
    }

    private void Siempre_Click(object sender, RoutedEventArgs e)
    {
        _isla.SiempreVisible = !_isla.SiempreVisible;
        BotonSiempre.Background = _isla.SiempreVisible ? Lima : Brushes.Transparent;
    }
}
