namespace PelnoFen.Core;

/// <summary>
/// El entrenador de productividad: hace visible la constancia y da una
/// siguiente acción clara. Puro y determinista — el reloj y el azar entran
/// como datos, así que se prueba sin montar nada.
/// </summary>
public static class Entrenador
{
    static readonly int[] Hitos = { 7, 14, 21, 30, 50, 66, 100, 150, 200, 300, 365 };

    /// <summary>De minutos desde medianoche a una hora legible sin ceros técnicos.</summary>
    public static string Hora(int minutos) => $"{minutos / 60}:{minutos % 60:00}";

    /// <summary>“1 tarea” / “3 tareas”: el plural sin maquinaria de ICU.</summary>
    public static string Plural(int n, string uno, string varios) =>
        n == 1 ? $"1 {uno}" : $"{n} {varios}";

    /// <summary>Días cumplidos de los últimos 7, desde que se creó el hábito.</summary>
    public static (int Hechos, int Posibles) Semana(Habito h, DateOnly hoy)
    {
        // The window starts at creation; without that date it starts at the earliest done day, and
        // with no days at all it starts today.
        var desde = h.Creado ?? (h.Dias.Count > 0 ? h.Dias.Min() : hoy);
        // Clamping keeps young habits from counting days before they existed. For example, a habit
        // created the day before yesterday has 3 possible days. A creation date in the future
        // still yields 1, so Posibles is never zero.
        int posibles = Math.Clamp(hoy.DayNumber - desde.DayNumber + 1, 1, 7);
        int hechos = 0;
        for (int i = 0; i < posibles; i++)
            if (h.HechoHoy(hoy.AddDays(-i))) hechos++;
        return (hechos, posibles);
    }

    /// <summary>Qué decir al marcar un hábito: el hito si lo hay, y si no, ánimo.</summary>
    public static string AlMarcar(Habito h, DateOnly hoy, Random? azar = null)
    {
        azar ??= Random.Shared;
        int r = h.Racha(hoy);
        // This check must stay above the milestone check: 66 is also in Hitos and would otherwise
        // get the generic text.
        if (r == 66) return "¡66 días! Es el promedio que tarda un hábito en volverse automático. Ya es parte de ti";
        if (Array.IndexOf(Hitos, r) >= 0) return $"¡{r} días seguidos! Esto ya va en serio";
        if (r > 1) return Pick($"¡Racha de {r} días!", $"¡{r} días seguidos!", $"{r} días y subiendo. ¡Así!", $"¡Otro día más! Ya son {r} días");
        // A streak of 0 or 1 with at most one recorded day is a first day; with more recorded days
        // it is a comeback after a gap.
        if (h.Dias.Count <= 1) return Pick("¡Primer día! Mañana seguimos", "¡Empezaste! El primero es el más difícil", "Día 1 cumplido. ¡Genial!");
        return Pick("¡De vuelta! Lo importante es no fallar dos veces", "¡Volviste! Eso es lo que cuenta", "Retomado. Mañana otra vez");

        // The local function reads azar after the fallback above, so a null argument uses
        // Random.Shared.
        string Pick(params string[] o) => o[azar.Next(o.Length)];
    }

    public static Respuesta Progreso(Datos d, DateTime ahora)
    {
        var hoy = DateOnly.FromDateTime(ahora);
        int pend = d.Tareas.Count(t => !t.Hecha);

        // This early return also protects the percentage below. Each habit contributes at least 1
        // possible day, so the divisor is nonzero once any habit exists.
        if (d.Habitos.Count == 0)
            return new(pend == 0
                ? "Todavía no tengo nada que medir. Crea tu primer hábito y empiezo a llevarte la cuenta."
                : $"Tienes {Plural(pend, "tarea pendiente", "tareas pendientes")} y ningún hábito todavía. ¿Creamos uno pequeño?",
                Animo.Escucha, Accion.Ninguna, 8)
            { Sugerencias = ["¿Qué hábito me recomiendas?", "¿Cómo empiezo un hábito?"] };

        var semanas = d.Habitos.Select(h => (H: h, S: Semana(h, hoy), Racha: h.Racha(hoy))).ToList();
        int hoyHechos = semanas.Count(f => f.H.HechoHoy(hoy));
        // Pooled over all habits, not averaged per habit. For example, 10 of 14 possible days
        // gives 71.
        int pct = (int)Math.Round(100.0 * semanas.Sum(f => f.S.Hechos) / semanas.Sum(f => f.S.Posibles));

        var partes = new List<string> { $"Hoy llevas {hoyHechos} de {semanas.Count} hábitos. En la última semana cumpliste el {pct} %." };

        // The list is non-empty here; on a tie, the first habit in list order wins.
        var mejor = semanas.MaxBy(f => f.Racha);
        if (mejor.Racha >= 2)
            partes.Add($"Tu mejor racha: «{mejor.H.Texto}», {mejor.Racha} días seguidos.");

        // A habit only qualifies with at least 3 possible days and under half of them done. The
        // lowest ratio comes first. With no match the result is a default tuple whose H is null.
        var cuesta = semanas.Where(f => f.S.Posibles >= 3 && f.S.Hechos * 2 < f.S.Posibles)
                            .OrderBy(f => (double)f.S.Hechos / f.S.Posibles).FirstOrDefault();
        if (cuesta.H is not null)
            partes.Add($"El que más te cuesta es «{cuesta.H.Texto}» ({cuesta.S.Hechos} de {cuesta.S.Posibles} días). Hazlo más pequeño: una versión de 2 minutos que puedas cumplir hasta en un día malo.");
        else if (pct >= 80 && semanas.Sum(f => f.S.Posibles) >= 5)
            partes.Add("Vas muy bien. Cuando sientas que salen solos, puedes subirles un punto o sumar otro.");

        if (pend > 0) partes.Add("Además hay " + Plural(pend, "tarea pendiente", "tareas pendientes") + ".");

        return new(string.Join("\n", partes),
            pct >= 70 ? Animo.Alegria : pct >= 40 ? Animo.Escucha : Animo.Sorpresa, Accion.Ninguna, 8)
        {
            Breve = $"Hoy {hoyHechos}/{semanas.Count} · semana {pct} %",
            Sugerencias = [
                "¿Qué hago ahora?",
                cuesta.H is not null ? "¿Cómo retomo un hábito?" : "Dame un consejo",
            ],
        };
    }

    public static Respuesta Siguiente(Datos d, DateTime ahora)
    {
        var hoy = DateOnly.FromDateTime(ahora);
        int minuto = ahora.Hour * 60 + ahora.Minute;

        // Longest streak first, then the usual time closest to now. A habit with no usual time
        // counts as distance 0, so it ties with one due right now.
        var pendiente = d.Habitos.Where(h => !h.HechoHoy(hoy))
                                 .OrderByDescending(h => h.Racha(hoy))
                                 .ThenBy(h => Math.Abs((h.HoraHabitual() ?? minuto) - minuto))
                                 .FirstOrDefault();
        var tarea = d.Tareas.FirstOrDefault(t => !t.Hecha);

        if (pendiente is not null)
        {
            int r = pendiente.Racha(hoy);
            string texto = r >= 2
                ? $"Ahora: «{pendiente.Texto}». Llevas {r} días seguidos y hoy todavía no lo marcas."
                : $"Ahora: «{pendiente.Texto}». Haz aunque sea la versión de 2 minutos.";
            if (tarea is not null) texto += $" Después: «{tarea.Texto}».";
            return new(texto, Animo.Escucha, Accion.Ninguna, 8)
            {
                Sugerencias = [$"hecho {pendiente.Texto}", "concentración 25"],
            };
        }
        if (tarea is not null)
            return new($"Hábitos al día. Ahora toca «{tarea.Texto}»: define el primer paso y dale 25 minutos.",
                Animo.Escucha, Accion.Ninguna, 8)
            { Sugerencias = ["concentración 25", $"hecho {tarea.Texto}"] };
        if (d.Habitos.Count > 0)
            return new("Todo al día: hábitos cumplidos y sin tareas. Descansa de verdad, te lo ganaste.",
                Animo.Alegria, Accion.Ninguna, 7)
            { Sugerencias = ["¿Cómo voy?", "Dame un consejo"] };
        return new("No tienes nada pendiente. Buen momento para crear un hábito pequeño.",
            Animo.Alegria, Accion.Ninguna, 7)
        { Sugerencias = ["¿Qué hábito me recomiendas?"] };
    }

    /// <summary>
    /// El entrenador al abrir la app: el saludo de día y el foco de lo de hoy.
    /// Marca el día como saludado.
    /// </summary>
    public static Respuesta Bienvenida(Datos d, DateTime ahora)
    {
        var hoy = DateOnly.FromDateTime(ahora);
        // Compare before overwriting. This call mutates d, so a second call the same day takes the
        // "de nuevo" path.
        bool primeraVez = d.UltimoSaludo != hoy;
        d.UltimoSaludo = hoy;

        string nombre = string.IsNullOrEmpty(d.Nombre) ? "" : ", " + d.Nombre;
        string saludo = !primeraVez
            ? "¡Hola de nuevo" + nombre + "!"
            : (ahora.Hour < 12 ? "¡Buenos días" : ahora.Hour < 19 ? "¡Buenas tardes" : "¡Buenas noches") + nombre + "!";

        var pendientes = d.Habitos.Where(h => !h.HechoHoy(hoy)).ToList();
        var tareas = d.Tareas.Where(t => !t.Hecha).ToList();

        if (d.Habitos.Count == 0 && tareas.Count == 0)
            return new Respuesta(saludo + " Soy " + d.NombreMascota + ". Ábreme y cuéntame qué hábito quieres empezar",
                Animo.Alegria, Accion.Ninguna, 7);

        var partes = new List<string>();
        if (pendientes.Count > 0) partes.Add(Plural(pendientes.Count, "hábito", "hábitos"));
        if (tareas.Count > 0) partes.Add(Plural(tareas.Count, "tarea", "tareas"));
        // Reached only with no pending habits and no pending tasks.
        if (partes.Count == 0)
            return new Respuesta(saludo + " Hoy ya lo tienes todo hecho",
                Animo.Alegria, Accion.Ninguna, 6);

        string texto = saludo + " Hoy: " + string.Join(" y ", partes) + ".";

        /* El momento oportuno: un hábito que ayer se escapó después de
           haberlo hecho anteayer. */
        var ayer = hoy.AddDays(-1);
        // Checked only on the first greeting of the day: a habit done two days ago but missed
        // yesterday.
        var escapado = primeraVez ? d.Habitos.FirstOrDefault(h => !h.HechoHoy(ayer)
                                                             && h.HechoHoy(hoy.AddDays(-2))) : null;
        if (escapado is not null)
            texto += $" Ayer se escapó «{escapado.Texto}»: hoy lo retomamos.";
        else
            texto += " Empieza por «" + (pendientes.Count > 0
                ? pendientes.MaxBy(h => h.Racha(hoy))!.Texto : tareas[0].Texto) + "».";

        return new Respuesta(texto, Animo.Alegria, Accion.Ninguna, 9);
    }

    /// <summary>
    /// El entrenador actuando SOLO: en un día nuevo va con la bienvenida, a la hora
    /// en que sueles hacer un hábito te lo recuerda y si vas a perder una racha, te lo aprieta.
    /// </summary>
    public static Respuesta? Proactivo(Datos d, DateTime ahora)
    {
        var hoy = DateOnly.FromDateTime(ahora);
        int minuto = ahora.Hour * 60 + ahora.Minute;

        /* Un día nuevo: la bienvenida llega sola, sin esperar al toque. */
        if (d.UltimoSaludo is { } vuelta && vuelta != hoy && ahora.Hour >= 6)
            return Bienvenida(d, ahora) with { Silencioso = true };

        /* El recordatorio del hábito llega a la hora en que sueles hacerlo,
           hasta hora y media después. Uno por hábito y día. */
        foreach (var h in d.Habitos)
        {
            if (h.HechoHoy(hoy) || h.UltimoAviso == hoy) continue;
            if (h.HoraHabitual() is not int hora) continue;
            // Inclusive window that doesn't wrap past midnight. For example, a usual time of 8:00
            // (480) covers 480–570.
            if (minuto < hora || minuto > hora + 90) continue;
            // Marked before returning, so each habit is reminded at most once a day and only one
            // reminder goes out per call.
            h.UltimoAviso = hoy;
            return new Respuesta($"Sueles hacer «{h.Texto}» sobre las {Hora(hora)}. ¿Vamos?",
                Animo.Escucha, Accion.Ninguna, 12)
            { Silencioso = true };
        }

        if (ahora.Hour >= 20 && d.UltimoAvisoRachas != hoy)
        {
            // Habits already reminded today are left out, as are streaks under 2.
            var peligro = d.Habitos.Where(h => !h.HechoHoy(hoy) && h.UltimoAviso != hoy && h.Racha(hoy) >= 2)
                                   .OrderByDescending(h => h.Racha(hoy)).ToList();
            if (peligro.Count > 0)
            {
                // Set only when something is at risk, so a day with no danger can still warn later
                // that evening.
                d.UltimoAvisoRachas = hoy;
                var t = peligro[0];
                return new Respuesta(peligro.Count == 1
                    ? $"Tu racha de {t.Racha(hoy)} días con «{t.Texto}» se pierde hoy. Aún hay tiempo"
                    : $"Hoy peligran {peligro.Count} rachas; la más larga, «{t.Texto}» ({t.Racha(hoy)} días). Aún hay tiempo",
                    Animo.Sorpresa, Accion.Ninguna, 14)
                { Silencioso = true };
            }
        }

        return null;
    }

    /// <summary>
    /// Lo que dice al tocarlo. A veces saca una charla; si no, mira tus hábitos
    /// y suelta un chispazo inofensivo. Sin IA, y encima respeta el
    /// <paramref name="anterior"/> para no repetir dos toques seguidos.
    /// </summary>
    public static Respuesta Toque(Datos d, DateTime ahora, Random azar, string? anterior = null)
    {
        // A 1-in-4 chance of a chat line; when Frases.Siguiente returns null it falls through to a
        // normal touch.
        if (azar.Next(4) == 0)
        {
            var charla = Frases.Siguiente(d, ahora, azar);
            if (charla is not null) return new(charla, Animo.Alegria, Accion.Ninguna, 5);
        }

        // Hasta 8 intentos de no repetir el toque anterior.
        for (int i = 0; i < 8; i++)
        {
            var eleccion = ElegirToque(d, ahora, azar);
            if (eleccion.Texto != anterior) return eleccion;
        }
        // After 8 repeats this may return the same text as anterior.
        return ElegirToque(d, ahora, azar);
    }

    static Respuesta ElegirToque(Datos d, DateTime ahora, Random azar)
    {
        var hoy = DateOnly.FromDateTime(ahora);
        string nombre = string.IsNullOrWhiteSpace(d.Nombre) ? "" : ", " + d.Nombre;
        var pendientes = d.Habitos.Where(h => !h.HechoHoy(hoy)).ToList();

        if (pendientes.Count > 0 && azar.Next(3) == 0)   // y te lo recuerda
        {
            var h = pendientes[azar.Next(pendientes.Count)];
            return new("Aún te falta «" + h.Texto + "». ¿Lo hacemos?", Animo.Escucha, Accion.Ninguna, 4);
        }
        if (d.Habitos.Count > 0 && pendientes.Count == 0 && azar.Next(3) == 0)
            return new("¡Hoy cumpliste todo" + nombre + "!", Animo.Alegria, Accion.Ninguna, 3);

        string[] normales = [
            "¡Ey!", "¿Qué pasa" + nombre + "?", "¿Qué hacemos?", "Cosquillas…",
            "¡Aquí estoy!", "¿Me llamabas?", "Dime", "¿Necesitas algo?",
            ahora.Hour >= 22 || ahora.Hour < 5 ? "¿No deberías dormir?"
                : ahora.Hour < 20 ? "¿Cómo va el día?" : "¿Cómo fue el día?",
        ];
        var anim = azar.Next(3) == 0 ? Animo.Alegria : Animo.Enojo;
        return new(normales[azar.Next(normales.Length)], anim, Accion.Ninguna, 3);
    }

    /// <summary>
    /// Lo que dice al despertar: según cuánto durmió y la hora que es.
    /// </summary>
    public static Respuesta AlDespertar(DateTime ahora, TimeSpan dormida, Random azar)
    {
        string[] sorpresa = ["¡Uf, me dormí profundo!", "¡Perdona, me dormí un buen rato!", "¿Cuánto dormí? Ya estoy aquí"];
        string[] normal = ["¡Ya desperté!", "Mmm… ya estoy aquí", "¡Uy! Estaba soñando", "Ya, ya… me desperté"];
        string[] tarde = ["Mmm… ¿ya es de noche?", "¿Todavía despierto a esta hora?"];
        // A sleep over 20 minutes takes precedence over the hour of day.
        var lista = dormida > TimeSpan.FromMinutes(20) ? sorpresa : ahora.Hour >= 22 || ahora.Hour < 5 ? tarde : normal;
        return new(lista[azar.Next(lista.Length)], Animo.Sorpresa, Accion.Ninguna, 3);
    }

    /// <summary>
    /// Los actos espontáneos: de vez en cuando toma una iniciativa coherente con su
    /// momento y con lo que SABE de ti —hábitos sin marcar, una racha que espera,
    /// tareas pendientes, la hora del almuerzo o de dormir—, en vez de soltar
    /// siempre la misma frase al azar. Son actos silenciosos.
    /// </summary>
    public static Respuesta? Espontaneo(Datos d, DateTime ahora, Random azar)
    {
        var hoy = DateOnly.FromDateTime(ahora);
        var pendientes = d.Habitos.Where(h => !h.HechoHoy(hoy)).ToList();
        int tareas = d.Tareas.Count(t => !t.Hecha);

        /* La vida propia va antes que los actos. */
        var propio = Vida.Momento(d, ahora, azar);
        // Anything Vida.Momento returns wins over everything below.
        if (propio is not null) return propio;

        // Una charla la mayoría de las veces; si no, uno de sus actos.
        if (azar.Next(10) < 6)
        {
            var charla = Frases.Siguiente(d, ahora, azar);
            if (charla is not null) return new(charla, Animo.Reposo, Accion.Ninguna, 5) { Silencioso = true };
        }

        var opciones = new List<Respuesta>();
        if (pendientes.Count > 0)
        {
            var h = pendientes.OrderByDescending(x => x.Racha(hoy)).First();
            int r = h.Racha(hoy);
            opciones.Add(new(r >= 2
                ? $"Tu racha de «{h.Texto}» ({r} días) te espera"
                : "¿Ya hiciste «" + h.Texto + "»?", Animo.Escucha, Accion.Ninguna, 5));
            if (pendientes.Count > 1)
                opciones.Add(new($"Te faltan {pendientes.Count} hábitos hoy", Animo.Escucha, Accion.Ninguna, 4));
        }
        if (tareas > 0)
            opciones.Add(new("Tienes " + Plural(tareas, "tarea pendiente", "tareas pendientes"), Animo.Reposo, Accion.Ninguna, 4));
        if (d.Habitos.Count > 0 && pendientes.Count == 0)
            opciones.Add(new("Hoy vas perfecto. Descansa un poco", Animo.Alegria, Accion.Ninguna, 4));

        int hh = ahora.Hour;
        if (hh >= 12 && hh < 14) opciones.Add(new("¿Ya almorzaste?", Animo.Escucha, Accion.Ninguna, 4));
        if (hh >= 23 || hh < 5) opciones.Add(new("Es tarde… duerme un poco", Animo.Sueno, Accion.Ninguna, 4));

        // Null when nothing applies, e.g. no habits, no tasks and outside lunch or night hours.
        return opciones.Count == 0 ? null : opciones[azar.Next(opciones.Count)] with { Silencioso = true };
    }
}
