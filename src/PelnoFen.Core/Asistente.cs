namespace PelnoFen.Core;

/// <summary>
/// El cerebro de Obmetro. Recibe texto y devuelve lo que tiene que decir,
/// qué expresar y qué acción le toca hacer a la app.
///
/// No sabe nada de clicks, transparencias ni sonidos: funciona sin
/// pantalla y por eso se puede comprobar entero.
/// </summary>
public sealed class Asistente
{
    private readonly Func<DateTime> _reloj;
    private DateTime _proxAviso;
    private readonly Random _azar;

    // Las respuestas tomadas de una lista se rotan para no repetirse seguido.
    private readonly Dictionary<string, int> _ultimaVariante = new();

    /// <summary>
    /// Picks one of the given phrasings at random and avoids the one last chosen for the same set.
    /// At least one option is required. The first option also serves as the set's key, so
    /// interpolated sets are tracked by whatever their first text works out to.
    /// </summary>
    internal string Variar(params string[] opciones)
    {
        // A single option has nothing to rotate, so it leaves no entry in the history.
        if (opciones.Length == 1) return opciones[0];
        var llave = opciones[0];
        var i = _azar.Next(opciones.Length);
        // On a repeat, shifting by 1 plus a draw in 0..n-2 lands on any other index. With four
        // options and a previous index of 2, the result is 3, 0 or 1.
        if (_ultimaVariante.TryGetValue(llave, out var antes) && i == antes)
            i = (i + 1 + _azar.Next(opciones.Length - 1)) % opciones.Length;
        _ultimaVariante[llave] = i;
        return opciones[i];
    }


    /// <param name="reloj">Para poder mandar el tiempo desde los tests.</param>
    /// <param name="azar">
    /// Para poder predecir qué sorteará Obmetro: las casualidades de su
    /// vida (mirar, variar) salen de aquí. Sin semilla si no se da.
    /// </param>
    public Asistente(Datos datos, Func<DateTime> reloj, Random? azar = null)
    {
        Datos = datos;
        _reloj = reloj;
        _azar = azar ?? new Random();
        Cerebro = new Cerebro(this, azar);
        Observador = new Observador(datos, azar);
    }

    /// <summary>
    /// Los ojos de Obmetro: mira a qué se le dice que mire y lo convierte en
    /// ánimo con resumen (la ventana activa la lee la app). Cerebro sin
    /// pantalla.
    /// </summary>
    public Respuesta? Mirar(string proceso, string titulo, int segundosInactivo)
    {
        if (!Datos.Observar) return null;
        // Returns null when observation is turned off, so there is nothing to show.
        return Observador.Mirar(proceso, titulo, _reloj(), segundosInactivo, RestanteConcentracion);
    }

    public Datos Datos { get; }
    public Cerebro Cerebro { get; }
    public Observador Observador { get; }

    /// <summary>Hora actual según Obmetro (la fija el reloj que se le haya dado).</summary>
    public DateTime Ahora => _reloj();

    /// <summary>
    /// Cuándo termina la concentración actual, si hay. Vive aquí, en el core,
    /// para que Obmetro sepa en cualquier parte si hay foco puesto.
    /// </summary>
    public DateTime? FinConcentracion { get; private set; }

    /// <summary>
    /// Clamped at zero. After the end time passes and before the next Tick clears it, this reads
    /// zero rather than a negative span.
    /// </summary>
    public TimeSpan? RestanteConcentracion =>
        FinConcentracion is { } fin ? Max(fin - _reloj(), TimeSpan.Zero) : null;

    /// <summary>
    /// Una frase de la usuaria: primero la entiende Comandos; la frase vacía
    /// se contesta aquí y el resto pasa por Vida y, al final, por el cerebro.
    /// </summary>
    public Respuesta Ejecutar(string entrada)
    {
        var c = Comandos.Interpretar(entrada);
        if (c.Tipo == Tipo.Vacio) return Ejecutar(c);
        // The order sets precedence: Vida's orders, then its replies, then the brain with the
        // parsed command. Each returns null to hand the phrase on. Only the empty phrase skips all
        // three.
        return Vida.Ordenes(Datos, entrada, _reloj(), _azar)
            ?? Vida.Responder(Datos, entrada, _reloj(), _azar)
            ?? Cerebro.Atender(entrada, c);
    }

    public Respuesta Ejecutar(Comando c)
    {
        // Read once so every branch of one command works with the same day.
        var hoy = DateOnly.FromDateTime(_reloj());
        switch (c.Tipo)
        {
            case Tipo.Vacio:
                return new Respuesta("", Animo.Reposo);

            case Tipo.Tarea:
                Datos.Tareas.Add(new Tarea { Texto = c.Texto });
                return new Respuesta(Variar(
                    $"Anotado: {c.Texto}", $"Listo, apunté «{c.Texto}»", $"Hecho, «{c.Texto}» a la lista",
                    $"Va: {c.Texto}", $"Lo tengo: {c.Texto}"), Animo.Alegria);

            case Tipo.Habito:
                // Duplicates are compared on normalized text, so a change in case, accents or
                // spacing alone doesn't create a new habit.
                if (Datos.Habitos.Any(h => Igual(h.Texto, c.Texto)))
                    return new Respuesta(Variar("Ese hábito ya lo tengo",
                        "Ya lo tenía apuntado",
                        "Ese ya está en mi lista",
                        "Jaja, ese ya existe"), Animo.Sorpresa);
                Datos.Habitos.Add(new Habito { Texto = c.Texto, Creado = hoy });
                return new Respuesta(Variar(
                    $"Nuevo hábito: {c.Texto}. ¡A por la racha!",
                    $"«{c.Texto}»: me encanta. Empezamos hoy",
                    $"Hábito creado: {c.Texto}. Tú puedes",
                    $"Apuntado «{c.Texto}». Un día a la vez",
                    $"¡Vamos con «{c.Texto}»! Hoy es el día 1"), Animo.Alegria, TiempoAviso: 6);

            case Tipo.Hecho:
                return Completar(c.Texto);

            case Tipo.Borrar:
                return Cerebro.Borrar(c.Texto);

            case Tipo.Lista:
                return Resumen(hoy);

            case Tipo.Recordar:
                // Both a text and a duration are needed. Otherwise nothing is stored and an
                // example is offered.
                if (c.Texto.Length == 0 || c.Duracion is null)
                    return new Respuesta("¿En cuánto? Ej: recordar beber agua en 10 min", Animo.Escucha, TiempoAviso: 8);
                Datos.Recordatorios.Add(new Recordatorio
                {
                    Texto = c.Texto,
                    Cuando = _reloj() + c.Duracion.Value,
                });
                return new Respuesta(Variar(
                    $"Te aviso en {Comandos.Formato(c.Duracion.Value)}",
                    $"Dentro de {Comandos.Formato(c.Duracion.Value)} te digo",
                    $"Vale, en {Comandos.Formato(c.Duracion.Value)} te lo recuerdo",
                    $"Anotado: aviso en {Comandos.Formato(c.Duracion.Value)}"), Animo.Alegria);

            case Tipo.Temporizador:
                if (c.Duracion is not { } t)
                    return new Respuesta("¿Cuánto tiempo? Ej: temporizador 10", Animo.Escucha, TiempoAviso: 6);
                // A timer's text is its formatted duration, which Tick later puts into the
                // announcement.
                Datos.Recordatorios.Add(new Recordatorio
                {
                    Texto = Comandos.Formato(t),
                    Cuando = _reloj() + t,
                    EsTemporizador = true,
                });
                return new Respuesta(Variar(
                    $"Temporizador de {Comandos.Formato(t)}",
                    $"Contando {Comandos.Formato(t)}…",
                    $"Va el reloj: {Comandos.Formato(t)}",
                    $"{Comandos.Formato(t)} en marcha"), Animo.Concentracion);

            case Tipo.Concentracion:
                if (c.Duracion is not { } f)
                    return new Respuesta("¿Cuánto? Ej: concentración 25", Animo.Escucha, TiempoAviso: 6);
                // A new session replaces any running one, since only one end time is kept.
                FinConcentracion = _reloj() + f;
                return new Respuesta(Variar(
                    $"Concentración: {Comandos.Formato(f)}. Sin distracciones",
                    $"A lo tuyo {Comandos.Formato(f)}. Yo vigilo",
                    $"{Comandos.Formato(f)} de foco. Silencio, por favor",
                    $"Foco de {Comandos.Formato(f)}. Aquí estaré a tu lado",
                    $"Empieza el foco: {Comandos.Formato(f)}"), Animo.Concentracion);

            case Tipo.Detener:
                // «Para» solo nombra los temporizadores; los recordatorios
                // normales siguen pendientes y avisan igual.
                var habia = FinConcentracion is not null
                    || Datos.Recordatorios.Any(r => r.EsTemporizador);
                FinConcentracion = null;
                Datos.Recordatorios.RemoveAll(r => r.EsTemporizador);
                return habia
                    ? new Respuesta(Variar("Detenido", "Parado",
                        "Listo, lo paré", "Ya no corre nada"), Animo.Reposo)
                    : new Respuesta(Variar("No hay nada en marcha",
                        "No tengo nada corriendo",
                        "Ahora mismo no hay nada que parar"), Animo.Reposo);

            case Tipo.Estado:
                // El estado de la PC: lo lee la app.
                return new Respuesta("", Animo.Escucha) { Accion = Accion.Estado };

            case Tipo.Ordenar:
                // El escritorio lo ordena la app, después de enseñar el plan.
                return new Respuesta("", Animo.Escucha) { Accion = Accion.Ordenar };

            case Tipo.Ayuda:
                return Cerebro.Ayuda();

            case Tipo.Saludo:
                return new Respuesta(Variar(
                    $"¡Hola! Soy {Datos.NombreMascota}",
                    "¡Ey, hola!",
                    "¡Hola! ¿Qué tal todo?",
                    $"Hola{(string.IsNullOrWhiteSpace(Datos.Nombre) ? "" : " " + Datos.Nombre)}, aquí estoy",
                    "¡Buenas!"), Animo.Alegria);

            default:
                return new Respuesta(Variar(
                    "No te entendí. Escribe «ayuda»",
                    "Mmm, eso no lo pillé. Prueba con «ayuda»",
                    "No supe qué hacer con eso. «ayuda» te enseña",
                    "Se me escapó. Dime «ayuda» y repasamos"), Animo.Sorpresa);
        }
    }

    /// <summary>
    /// Pasa el tiempo para Obmetro. La app llama a esto cada segundo y muestra
    /// lo que devuelve: aquí viven los recordatorios, el fin de la
    /// concentración y los avisos.
    /// </summary>
    public IReadOnlyList<Respuesta> Tick()
    {
        var ahora = _reloj();
        var salidas = new List<Respuesta>();

        // Due items are copied with ToList before removal, because removing from the list while
        // enumerating it would throw. Oldest first, so several overdue ones come out in the order
        // they fell due.
        foreach (var r in Datos.Recordatorios
            .Where(r => r.Cuando <= ahora)
            .OrderBy(r => r.Cuando).ToList())
        {
            Datos.Recordatorios.Remove(r);
            salidas.Add(r.EsTemporizador
                ? new Respuesta(Variar(
                    $"¡Tiempo! Pasaron {r.Texto}",
                    $"¡Ding! Ya pasaron {r.Texto}",
                    $"Se acabó: {r.Texto}",
                    $"¡Listo! {r.Texto} cumplidos"), Animo.Sorpresa, TiempoAviso: 15)
                : new Respuesta(Variar(
                    $"¡Ey! {r.Texto}",
                    $"Te toca: {r.Texto}",
                    $"Acuérdate: {r.Texto}",
                    $"Psst… {r.Texto}"), Animo.Sorpresa, TiempoAviso: 15));
        }

        // Announced after the same tick's reminders, and cleared so it fires only once.
        if (FinConcentracion is { } fin && fin <= ahora)
        {
            FinConcentracion = null;
            salidas.Add(new Respuesta(Variar(
                "¡Concentración completa! Levántate, estira y toma agua",
                "¡Foco terminado! Estira un poco y bebe agua",
                "¡Lo lograste! Descansa la vista un momento",
                "Fin del foco. Muévete y respira"), Animo.Alegria, TiempoAviso: 12));
        }

        // No es aviso durante el foco, y va poco a poco: como mucho se pregunta
        // una vez cada treinta segundos.
        if (salidas.Count == 0 && Datos.Avisos && FinConcentracion is null && ahora >= _proxAviso)
        {
            // Pushed forward even when the coach has nothing to say, so it is asked at most every
            // 30 seconds. The initial value is DateTime's default, so the first eligible tick
            // always asks.
            _proxAviso = ahora.AddSeconds(30);
            if (Entrenador.Proactivo(Datos, ahora) is { } aviso)
                salidas.Add(aviso);
        }

        return salidas;
    }

    /// <summary>
    /// Antes de que se vea la primera ventana, en cada arranque: a quién saluda.
    /// </summary>
    public Respuesta Bienvenida() => Entrenador.Bienvenida(Datos, _reloj());

    /// <summary>
    /// Qué toca hacer ahora: el pendiente pedido o, si no hay, lo más atrasado.
    /// </summary>
    public Respuesta Siguiente() => Entrenador.Siguiente(Datos, _reloj());

    private Respuesta Completar(string texto)
    {
        // Guarded because an empty text is contained in every task and would complete the first
        // pending one.
        if (texto.Length == 0)
            return new Respuesta("¿Cuál? Ej: hecho comprar pan", Animo.Escucha, TiempoAviso: 6);

        // When both could match, a task wins over a habit.
        var (tarea, habito) = Encontrar(texto);
        if (tarea is not null) return CompletarTarea(tarea.Id);
        if (habito is not null) return MarcarHabito(habito.Id);

        return new Respuesta(Variar(
            $"No encuentro «{texto}»",
            $"«{texto}»… no lo veo en mi lista",
            $"No tengo nada que se parezca a «{texto}»"), Animo.Tristeza);
    }

    /// <summary>
    /// Busca entre las tareas pendientes y los hábitos el que mejor encaja con
    /// lo dicho: a las buenas (contiene el texto) y, si no, por parecido de
    /// sus palabras clave.
    /// </summary>
    public (Tarea? Tarea, Habito? Habito) Encontrar(string texto, bool incluirHechas = false)
    {
        // Finished tasks are searched only on request.
        var tareas = Datos.Tareas.Where(t => incluirHechas || !t.Hecha).ToList();

        // Plain containment on normalized text comes first and takes the first hit, tasks before
        // habits. An empty text matches the first candidate.
        var tarea = tareas.FirstOrDefault(t => Contiene(t.Texto, texto));
        if (tarea is not null) return (tarea, null);
        var habito = Datos.Habitos.FirstOrDefault(h => Contiene(h.Texto, texto));
        if (habito is not null) return (null, habito);

        var claves = Lengua.Claves(texto);
        if (claves.Count == 0) return (null, null);
        // The score required grows with the number of keywords given. One keyword needs 0.75, two
        // need 1 and four need 2.
        var exigencia = Math.Max(0.75, claves.Count * 0.5);

        Tarea? mejorT = null;
        Habito? mejorH = null;
        double mejor = 0;
        foreach (var t in tareas)
        {
            var n = Lengua.Coincidencia(claves, Lengua.Claves(t.Texto));
            // Strictly greater keeps the earliest best. A habit must beat the best task outright,
            // so a tie goes to the task.
            if (n >= exigencia && n > mejor) { mejor = n; mejorT = t; mejorH = null; }
        }
        foreach (var h in Datos.Habitos)
        {
            var n = Lengua.Coincidencia(claves, Lengua.Claves(h.Texto));
            if (n >= exigencia && n > mejor) { mejor = n; mejorH = h; mejorT = null; }
        }
        return (mejorT, mejorH);
    }

    /// <summary>El botoncito de cada fila pulsa por el id.</summary>
    public Respuesta CompletarTarea(Guid id)
    {
        // Only pending tasks count, so tapping a task already done gets the same reply as a
        // removed one.
        var tarea = Datos.Tareas.FirstOrDefault(t => t.Id == id && !t.Hecha);
        if (tarea is null) return new Respuesta("Esa tarea ya no está", Animo.Sorpresa);
        tarea.Hecha = true;
        var queda = Datos.Tareas.Count(t => !t.Hecha);
        return new Respuesta(queda == 0
            ? Variar("¡Tarea hecha! No queda ninguna",
                     "¡Todo limpio! No te queda nada",
                     "¡Última tarea fuera!")
            : Variar("¡Tarea hecha!", "¡Una menos!", "¡Bien ahí!", "Tachada. Sigue así", "¡Eso es!"), Animo.Alegria);
    }

    /// <summary>El botoncito de cada fila de hábitos marca el de ese id.</summary>
    public Respuesta MarcarHabito(Guid id)
    {
        var h = Datos.Habitos.FirstOrDefault(h => h.Id == id);
        if (h is null) return new Respuesta("Ese hábito ya no está", Animo.Sorpresa);
        var ahora = _reloj();
        var hoy = DateOnly.FromDateTime(ahora);
        if (h.HechoHoy(hoy)) return new Respuesta("Ese hábito ya estaba hecho hoy", Animo.Sorpresa);

        h.Dias.Add(hoy);
        // Time of day in minutes since midnight, so 14:05 gives 845.
        h.Horas.Add(ahora.Hour * 60 + ahora.Minute);
        // Keeps only the latest 30 times. Dropping one per mark holds the cap because each mark
        // adds just one.
        if (h.Horas.Count > 30) h.Horas.RemoveAt(0);
        var frase = Entrenador.AlMarcar(h, hoy, _azar);
        // The "all done" remark needs more than one habit, so a single habit never gets it.
        if (Datos.Habitos.Count > 1 && Datos.Habitos.All(x => x.HechoHoy(hoy)))
            frase += ". ¡Y con eso, todos los de hoy!";
        return new Respuesta(frase, Animo.Alegria, TiempoAviso: 6);
    }

    public Respuesta BorrarTarea(Guid id)
    {
        var n = Datos.Tareas.RemoveAll(t => t.Id == id);
        return n > 0 ? new Respuesta("Tarea borrada") : new Respuesta("Esa tarea ya no está", Animo.Sorpresa);
    }

    public Respuesta BorrarHabito(Guid id)
    {
        var n = Datos.Habitos.RemoveAll(h => h.Id == id);
        return n > 0 ? new Respuesta("Hábito borrado") : new Respuesta("Ese hábito ya no está", Animo.Sorpresa);
    }

    private Respuesta Resumen(DateOnly hoy)
    {
        var pendientes = Datos.Tareas.Where(t => !t.Hecha).ToList();
        var sinHacer = Datos.Habitos.Count(h => !h.HechoHoy(hoy));
        if (pendientes.Count == 0 && sinHacer == 0)
            return new Respuesta("Todo al día", Animo.Alegria);

        var partes = new List<string>();
        if (pendientes.Count > 0)
            partes.Add($"{pendientes.Count} pendiente{(pendientes.Count == 1 ? "" : "s")}: {pendientes[0].Texto}");
        if (sinHacer > 0)
            partes.Add($"{sinHacer} hábito{(sinHacer == 1 ? "" : "s")} por hacer hoy");

        return new Respuesta(string.Join(" · ", partes), Animo.Escucha, TiempoAviso: 9);
    }

    /// <summary>Iguales si solo se distinguen en mayúsculas, acentos o espacios.</summary>
    private static bool Igual(string a, string b) => Comandos.Normalizar(a) == Comandos.Normalizar(b);
    private static bool Contiene(string texto, string buscado) => Comandos.Normalizar(texto).Contains(Comandos.Normalizar(buscado));
    private static TimeSpan Max(TimeSpan a, TimeSpan b) => a > b ? a : b;
}
