using System.Globalization;
using System.Text.RegularExpressions;

namespace PelnoFen.Core;

/// <summary>
/// Lo que hace que Obmetro parezca una compañera y no una alarma con patas:
/// saluda al volver (y se enoja un poco si llevas días sin darle de comer),
/// recuerda las fechas de importancia, pregunta cosas y se acuerda de sus
/// respuestas, anota cuando le dan una orden ("agenda", "recordar..."),
/// y de noche le pregunta cómo te fue… Todo sin IA, solo con fechas,
/// contadores y frases bien pensadas.
/// </summary>
public static partial class Vida
{
    /// <summary>
    /// Months are indexed by month − 1, and LeerFecha matches against these lowercase names.
    /// </summary>
    private static readonly string[] Meses =
    {
        "enero", "febrero", "marzo", "abril", "mayo", "junio",
        "julio", "agosto", "septiembre", "octubre", "noviembre", "diciembre",
    };

    // Las efemérides de la app: usos (días) en los que merece la pena decir algo.
    private static readonly int[] HitosDeUso = { 7, 30, 50, 100, 200, 365 };

    // Las preguntas que Obmetro hace para conocerte: clave con la que se guarda la respuesta y texto.
    public static readonly (string Clave, string Texto)[] Preguntas =
    {
        ("momento", "¿Trabajas mejor de mañana, de tarde o de noche?"),
        ("bebida", "¿Eres más de café, de té o de agua?"),
        ("musica", "¿Qué música te ayuda a concentrarte?"),
        ("descanso", "¿Qué te gusta hacer para descansar?"),
        ("meta", "¿Cuál es tu meta más importante de este mes?"),
        ("trabajo", "¿A qué te dedicas?"),
        ("comida", "¿Cuál es tu comida favorita?"),
        ("animal", "¿Te gustan más los perros o los gatos?"),
        ("motivo", "¿Qué te motiva en los días difíciles?"),
        ("cumple", "¿Cuándo es tu cumpleaños?"),
        ("dormir", "¿A qué hora sueles irte a dormir?"),
        ("orgullo", "¿De qué te sientes orgulloso últimamente?"),
    };

    private static string Uno(Random azar, params string[] opciones) => opciones[azar.Next(opciones.Length)];

    // Las frases llevan nombre: si todavía no te conoce, no se lo inventa.
    private static string Coma(Datos d) => string.IsNullOrWhiteSpace(d.Nombre) ? "" : ", " + d.Nombre;

    private static Respuesta Suave(string texto, Animo animo, int segundos = 5)
        => new(texto, animo, Accion.Ninguna, segundos) { Silencioso = true };

    // ---------- Al abrir la app ----------

    /// <summary>
    /// El saludo de "te he echado de menos". Actualiza los contadores de
    /// visita (racha, hora habitual, cumpleaños, efemérides) y devuelve lo
    /// que merezca decir ese día: nada, o hasta dos frases.
    /// </summary>
    public static IReadOnlyList<Respuesta> AlAbrir(Datos d, DateTime ahora, Random azar)
    {
        DateOnly hoy = DateOnly.FromDateTime(ahora);
        int ahoraMin = ahora.Hour * 60 + ahora.Minute;
        // The gap is measured before UltimaVisita is overwritten; on the very first visit it is 0.
        // The usual hour above is also taken before today's start is added, so today's time cannot
        // pull the median toward itself.
        int dias = d.UltimaVisita is { } u ? hoy.DayNumber - u.DayNumber : 0;

        // Hora habitual de inicio: la mediana de los últimos inicios.
        int? habitual = d.Inicios.Count < 5 ? null
            : d.Inicios.OrderBy(x => x).ElementAt(d.Inicios.Count / 2);

        // A second opening on the same day says nothing and leaves every counter untouched, so
        // DiasDeUso counts days rather than launches.
        if (d.UltimaVisita == hoy) return Array.Empty<Respuesta>();

        d.PrimerDia ??= hoy;
        d.UltimaVisita = hoy;
        d.DiasDeUso++;
        d.Inicios.Add(ahoraMin);
        // Only the last 30 starts are kept. The median uses index Count/2, so with 6 starts it
        // takes the 4th smallest.
        if (d.Inicios.Count > 30) d.Inicios.RemoveAt(0);

        // Phrases are added in priority order and only the first two are returned. FechaEspecial
        // and the milestone record themselves as said as soon as they are added.
        var frases = new List<Respuesta>();

        DateOnly ayer = hoy.AddDays(-1);

        if (dias >= 3)
        {
            frases.Add(Suave(Uno(azar,
                $"¡Volviste{Coma(d)}! Llevaba {dias} días sin verte",
                $"¡{dias} días sin ti! Te extrañé",
                $"Pensé que te habías olvidado de mí… {dias} días. Me alegra verte"), Animo.Alegria, 6));
        }
        else if (dias == 1 && d.Habitos.Count > 0)
        {
            // Al día siguiente le damos el resultado de ayer.
            if (d.Habitos.All(h => h.HechoHoy(ayer)))
                frases.Add(Suave(Uno(azar,
                    "Ayer cumpliste todo. ¡Hoy repetimos!",
                    "Lo de ayer fue perfecto. Sigo contenta",
                    $"Ayer no fallaste ni uno{Coma(d)}. ¡Qué orgullo!"), Animo.Alegria, 5));
            else if (d.Habitos.All(h => !h.HechoHoy(ayer)))
                frases.Add(Suave(Uno(azar,
                    "Ayer no salió ninguno, y no pasa nada. Hoy empezamos de cero",
                    "Ayer fue un día difícil. Hoy con uno pequeño me conformo",
                    $"Lo de ayer ya pasó. ¿Hoy hacemos al menos uno?"), Animo.Escucha, 6));
            // Si cumplió algunos pero no todos, con un resumen bastaba.
        }

        Respuesta? fecha = FechaEspecial(d, ahora, azar);
        if (fecha is not null) frases.Add(fecha);

        // DiasDeUso goes up by one per day, so each milestone matches exactly once. UltimoHito
        // stops the same number from being celebrated twice.
        if (Array.Exists(HitosDeUso, x => x == d.DiasDeUso) && d.DiasDeUso > d.UltimoHito)
        {
            d.UltimoHito = d.DiasDeUso;
            frases.Add(Suave(Uno(azar,
                $"¡Ya llevamos {d.DiasDeUso} días juntos!",
                $"Hoy es nuestro día número {d.DiasDeUso}. Gracias por seguir aquí",
                $"{d.DiasDeUso} días a tu lado{Coma(d)}. ¡Y los que faltan!"), Animo.Alegria, 6));
        }

        // This needs at least 5 stored starts and a recent visit. With a usual hour of 540 (9:00)
        // and an opening at 11:00 (660), the difference is 120 minutes, which gets the "later than
        // usual" line. Times are minutes since midnight, so 23:30 and 0:30 are 1380 minutes apart.
        if (habitual is int hab && dias <= 2 && Math.Abs(ahoraMin - hab) >= 90)
        {
            string cuando = Entrenador.Hora(hab);
            frases.Add(Suave(ahoraMin > hab
                ? Uno(azar,
                    $"Hoy empiezas más tarde que de costumbre (sueles llegar sobre las {cuando})",
                    $"¿Se te pegaron las sábanas? Sueles estar aquí a las {cuando}",
                    $"Te esperaba desde las {cuando}, más o menos")
                : Uno(azar,
                    $"¡Qué temprano hoy! Sueles empezar sobre las {cuando}",
                    $"Madrugaste: normalmente llegas a las {cuando}",
                    "Hoy vienes antes de lo normal. ¿Día importante?"), Animo.Sorpresa, 6));
        }

        // Como mucho dos a la vez: que no parezca un centro de mensajes.
        return frases.Take(2).ToList();
    }

    private static Respuesta? FechaEspecial(Datos d, DateTime ahora, Random azar)
    {
        DateOnly hoy = DateOnly.FromDateTime(ahora);
        if (d.UltimaFechaEspecial == hoy) return null;

        string? frase = null;
        // Only the first match applies: birthday, then New Year, then the 1st of the month,
        // Monday, Friday, weekend. Tuesday to Thursday gets nothing. A birthday that is not known
        // (null) never matches.
        if (d.CumpleDia == hoy.Day && d.CumpleMes == hoy.Month)
            frase = Uno(azar,
                $"¡Feliz cumpleaños{Coma(d)}! Hoy el día es tuyo",
                $"¡Hoy cumples años{Coma(d)}! Felicidades",
                $"¡Feliz cumple! Hoy se celebra");
        else if (hoy.Month == 1 && hoy.Day == 1)
            frase = "¡Feliz año nuevo! Buen día para empezar un hábito";
        else if (hoy.Day == 1)
            frase = Uno(azar,
                "Mes nuevo, página en blanco",
                "Empieza el mes: ¿qué quieres lograr en este?",
                "Día 1. Buen momento para un hábito nuevo");
        else if (hoy.DayOfWeek == DayOfWeek.Monday)
            frase = Uno(azar,
                "Lunes: semana nueva, cuenta nueva",
                "Es lunes. Empezamos suave y cogemos ritmo",
                "Nueva semana. ¿Por cuál hábito arrancamos?");
        else if (hoy.DayOfWeek == DayOfWeek.Friday)
            frase = Uno(azar, "¡Por fin viernes!", "Viernes: último empujón de la semana", "Es viernes y se nota en el aire");
        else if (hoy.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday)
            frase = Uno(azar,
                "Fin de semana: hoy vamos con calma",
                "¿Trabajando en fin de semana? Tómalo con calma",
                "Hoy toca descansar un poco también");

        // The day is marked as used only when there was something to say.
        if (frase is null) return null;
        // Una vez al día como mucho.
        d.UltimaFechaEspecial = hoy;
        return Suave(frase, Animo.Alegria, 6);
    }

    // ---------- De cuando en cuando, con la app abierta ----------

    /// <summary>
    /// La conversación espontánea: a veces te pregunta algo (y lo guarda),
    /// te recuerda algo suyo y, de noche, cómo te fue. Devuelve null casi
    /// siempre, para que no resulte pesado.
    /// </summary>
    public static Respuesta? Momento(Datos d, DateTime ahora, Random azar)
    {
        DateOnly hoy = DateOnly.FromDateTime(ahora);
        // This call must run before the checks below: it expires a stale question and stores it as
        // ignored, which the insistence branch then reads. The branch order is the priority: night
        // summary, weekly summary, diary question, insistence, new question, memories, small
        // noises.
        string? pendiente = PendienteVigente(d, ahora);

        // El resumen de la noche y el de la semana tienen prioridad sobre
        // las preguntas, y son un mensaje al día como mucho cada uno.
        if (ahora.Hour >= 21 && d.UltimoResumen != hoy && (d.Habitos.Count + d.Tareas.Count) > 0)
        {
            d.UltimoResumen = hoy;
            return ResumenDelDia(d, hoy, azar);
        }
        // On Sundays after 21h the daily summary wins the first call, and the weekly one comes on
        // a later call.
        if (ahora.DayOfWeek == DayOfWeek.Sunday && ahora.Hour >= 18 && d.UltimoResumenSemana != hoy && d.Habitos.Count > 0)
        {
            d.UltimoResumenSemana = hoy;
            return ResumenDeLaSemana(d, hoy);
        }

        // La pregunta de la noche.
        if (d.Preguntas && pendiente is null && ahora.Hour >= 20 && d.UltimoDiario != hoy)
        {
            // The diary question is marked as asked before any answer comes, so it is asked at
            // most once a day even if it is ignored. It is never asked over a live question.
            d.UltimoDiario = hoy;
            return Preguntar(d, "diario", Uno(azar,
                "¿Cómo te fue hoy? Cuéntamelo en una frase",
                "¿Qué tal estuvo tu día?",
                "Antes de cerrar: ¿cómo fue hoy?"), ahora);
        }

        // && binds tighter than ||, so today's diary entry only clears an ignored key of "diario".
        // Any other key is cleared only once its answer is in Gustos.
        if (d.Preguntas && pendiente is null && d.IgnoradaClave is { } ignorada && d.IgnoradaDesde is not null
            && (d.Gustos.ContainsKey(ignorada) || d.Diario.ContainsKey(hoy.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)) && ignorada == "diario"))
            d.IgnoradaClave = null; // ya contestó de otra forma
        else if (d.Preguntas && pendiente is null && d.IgnoradaClave is { } aRepetir && d.IgnoradaDesde is { } desde
                 && ahora - desde >= TimeSpan.FromMinutes(30) && azar.Next(3) == 0 && TextoDe(aRepetir) is { } insistencia)
        {
            // An ignored question is repeated after 30 minutes, with a 1-in-3 chance per call. If
            // it is ignored again it is stored as ignored again, so it can come back once more.
            d.IgnoradaClave = null;
            d.IgnoradaDesde = null;
            return Preguntar(d, aRepetir, Uno(azar, $"¿Me respondes lo de antes? {insistencia}",
                $"Se me quedó pendiente: {insistencia}", $"Oye, ¿y esto? {insistencia}"), ahora);
        }

        // The daily question count resets on the first call of a new day.
        if (d.UltimaPregunta != hoy)
        {
            d.UltimaPregunta = hoy;
            d.PreguntasHoy = 0;
        }
        // Spontaneous questions are limited to 3 a day and spaced at least 45 minutes apart, with
        // a 1-in-5 chance per call. The diary question and repeated questions do not count toward
        // the 3.
        if (d.Preguntas && pendiente is null && d.PreguntasHoy < 3 &&
            (d.UltimaPreguntaHora is null || ahora - d.UltimaPreguntaHora.Value >= TimeSpan.FromMinutes(45)) && azar.Next(5) == 0
            && SiguientePregunta(d, azar) is { } p)
        {
            d.PreguntasHoy++;
            return Preguntar(d, p.Clave, p.Texto, ahora);
        }

        // A veces recuerda algo que le contaste antes.
        if (d.Gustos.Count > 0 && azar.Next(8) == 0 && RecuerdoDeGusto(d, azar) is { } recuerdo)
            return recuerdo;

        // Y otras veces un recuerdo importante.
        if (d.Notas.Count > 0 && azar.Next(10) == 0)
            return Suave(Uno(azar,
                "Me pediste que recordara: «{0}»",
                "No se me olvida: «{0}»",
                "Por si acaso: «{0}»").Replace("{0}", d.Notas[azar.Next(d.Notas.Count)]), Animo.Escucha, 6);

        // Pequeños detalles de vida: a veces estornuda, se estira o tararea.
        if (azar.Next(7) == 0)
        {
            var vivencias = new (string txt, Animo emocion)[]
            {
                ("¡Achís!", Animo.Sorpresa), ("*se estira*", Animo.Alegria),
                ("La, la, la…", Animo.Alegria), ("Mmm…", Animo.Escucha),
                ("*bostezo*", Animo.Sueno), ("¿Eso fue un ruido?", Animo.Sorpresa),
                ("*mira por la ventana*", Animo.Reposo), ("¡Hip! Tengo hipo", Animo.Sorpresa),
                ("*tararea*", Animo.Alegria), ("*se rasca la cabeza*", Animo.Escucha),
            };
            (string txt, Animo emocion) = vivencias[azar.Next(vivencias.Length)];
            return Suave(txt, emocion, 3);
        }
        return null;
    }

    private static Respuesta Preguntar(Datos d, string clave, string pregunta, DateTime ahora)
    {
        // PreguntaHecha starts the 10-minute answer window; UltimaPreguntaHora sets the 45-minute
        // spacing.
        d.PreguntaPendiente = clave;
        d.PreguntaHecha = ahora;
        d.UltimaPreguntaHora = ahora;
        return Suave(pregunta, Animo.Escucha, 12) with { PideRespuesta = true };
    }

    // El texto de una "pregunta" por su clave, vigente o no.
    private static string? TextoDe(string clave)
        => clave == "diario" ? "¿Cómo te fue hoy?"
           : Preguntas.FirstOrDefault(p => p.Clave == clave).Texto;

    /// <summary>La pregunta que todavía espera respuesta, o null (para el cuadro del collar).</summary>
    public static string? PreguntaActual(Datos d, DateTime ahora)
    {
        string? pendiente = PendienteVigente(d, ahora);
        // TextoDe gives null for a key that is not in Preguntas, because FirstOrDefault returns
        // the default tuple with a null Texto.
        return pendiente is null ? null : TextoDe(pendiente);
    }

    /// <summary>Obmetro pregunta desde el collar y tú no respondes: no se enfada, lo deja pasar.</summary>
    public static void Descartar(Datos d, DateTime ahora)
    {
        if (PendienteVigente(d, ahora) is not { } pendiente) return;
        d.IgnoradaClave = pendiente;
        d.IgnoradaDesde = ahora;
        d.PreguntaPendiente = null;
        d.PreguntaHecha = null;
    }

    private static (string Clave, string Texto)? SiguientePregunta(Datos d, Random azar)
    {
        // "cumple" also counts as answered once a birthday is known from an order, because that
        // path never writes to Gustos. "diario" is never in this list.
        var libres = Preguntas.Where(p => !d.Gustos.ContainsKey(p.Clave)
            && !(p.Clave == "cumple" && d.CumpleDia is not null)).ToList();
        return libres.Count > 0 ? libres[azar.Next(libres.Count)] : null;
    }

    // Una pregunta espera respuesta como mucho 10 minutos: luego se da por
    // ignorada en silencio (y más tarde Obmetro puede volver a insistir).
    private static string? PendienteVigente(Datos d, DateTime ahora)
    {
        if (d.PreguntaPendiente is null) return null;
        // A question stays live for at most 10 minutes, and only if the clock has not gone
        // backwards. Asked at 20:00, it is still live at 20:10 and expires just after. This check
        // also changes the data, so even PreguntaActual can turn an old question into an ignored
        // one.
        if (d.PreguntaHecha is { } t && ahora - t <= TimeSpan.FromMinutes(10) && ahora >= t) return d.PreguntaPendiente;
        // Caducada: queda guardada como ignorada.
        d.IgnoradaClave = d.PreguntaPendiente;
        // If there is no ask time, the 30-minute wait before repeating starts now.
        d.IgnoradaDesde = d.PreguntaHecha ?? ahora;
        d.PreguntaPendiente = null;
        d.PreguntaHecha = null;
        return null;
    }

    private static Respuesta? RecuerdoDeGusto(Datos d, Random azar)
    {
        (string clave, string valor) = d.Gustos.ElementAt(azar.Next(d.Gustos.Count));
        // Keys without a phrase here ("momento", "trabajo", "animal", "cumple") give null, and
        // Momento moves on to the notes.
        string? frase = clave switch
        {
            "meta" => Uno(azar, $"¿Cómo va tu meta del mes? «{valor}»", $"No me olvido de tu meta: «{valor}». ¿Un pasito hoy?"),
            "bebida" => Uno(azar, $"¿Ya te tomaste algo? Me dijiste: «{valor}»", $"Hora de tu bebida favorita… «{valor}», ¿no?"),
            "musica" => $"¿Ponemos música para concentrarte? Me dijiste «{valor}»",
            "descanso" => Uno(azar, $"Cuando termines, te ganaste descansar con «{valor}»", $"No olvides tu descanso: «{valor}»"),
            "motivo" => $"En los días difíciles me dijiste que te motiva «{valor}». Acuérdate hoy",
            "comida" => $"Pensaba en tu comida favorita: «{valor}». Qué hambre",
            "orgullo" => $"Sigo acordándome de lo que te tenía orgulloso: «{valor}»",
            "dormir" => $"Recuerda que sueles dormir a «{valor}». No te pases hoy",
            _ => null,
        };
        return frase is null ? null : Suave(frase, Animo.Escucha, 7);
    }

    /// <summary>
    /// Resumen de la noche: "Hoy has hecho 3 de 5 hábitos… ¡Día redondo!".
    /// Lo lanza Momento a partir de las 21h, una vez al día, y cuenta como
    /// su tirada de ese rato.
    /// </summary>
    public static Respuesta ResumenDelDia(Datos d, DateOnly hoy, Random azar)
    {
        int numHab = d.Habitos.Count;
        int hechos = d.Habitos.Count(h => h.HechoHoy(hoy));
        int pendTar = d.Tareas.Count(t => !t.Hecha);

        var partes = new List<string>();
        if (numHab > 0) partes.Add($"{hechos} de {Entrenador.Plural(numHab, "hábito", "hábitos")}");
        partes.Add(pendTar == 0 ? "ninguna tarea pendiente" : Entrenador.Plural(pendTar, "tarea pendiente", "tareas pendientes"));

        // Without habits there is no closing remark, only the count of pending tasks, which
        // includes every unfinished task whatever its date.
        string coletilla = numHab == 0 ? ""
            : hechos == numHab ? Uno(azar, " ¡Día redondo!", " Hoy no fallaste ni uno.", " Perfecto.")
            : hechos == 0 ? Uno(azar, " Aún estás a tiempo de uno.", " Mañana lo intentamos de nuevo.")
            : Uno(azar, " Nada mal.", " Vas bien.", " Aún puedes cerrar otro.");

        return Suave("Resumen de hoy: " + string.Join(" y ", partes) + "." + coletilla,
            hechos == numHab && numHab > 0 ? Animo.Alegria : Animo.Escucha, 9);
    }

    /// <summary>
    /// Resumen de la semana: los hábitos cumplidos esta semana (lun-dom) y
    /// la comparación con la anterior. Lo lanza Momento los domingos por
    /// la tarde, una vez a la semana.
    /// </summary>
    public static Respuesta ResumenDeLaSemana(Datos d, DateOnly hoy)
    {
        // Days 0–6 back from today, so on a Sunday this is Monday to Sunday; the line below counts
        // the 7 days before that. With 9 this week and 6 before, it says "3 más que la anterior".
        int esta = d.Habitos.Sum(h => Enumerable.Range(0, 7).Count(i => h.HechoHoy(hoy.AddDays(-i))));
        int antes = d.Habitos.Sum(h => Enumerable.Range(7, 7).Count(i => h.HechoHoy(hoy.AddDays(-i))));
        string comp = antes == 0 ? "" : esta > antes ? $", {esta - antes} más que la anterior. ¡Vas subiendo!"
            : esta < antes ? $", {antes - esta} menos que la anterior. La próxima la remontamos"
            : ", igual que la anterior. Constancia pura";
        // When both weeks are zero, or there was nothing before, there is no comparison, and the
        // mood is happy.
        return Suave($"Tu semana: cumpliste hábitos {esta} {(esta == 1 ? "vez" : "veces")}{(comp.Length == 0 ? "." : comp)}",
            esta >= antes ? Animo.Alegria : Animo.Escucha, 10);
    }

    /// <summary>Lo que ha ido aprendiendo de ti, para decírselo ("qué sabes de mí").</summary>
    public static IEnumerable<string> LoQueSe(Datos d)
    {
        if (d.CumpleDia is { } cd && d.CumpleMes is { } cm) yield return $"Tu cumpleaños es el {cd} de {Meses[cm - 1]}.";
        // Same median as in AlAbrir, but here it includes today's start.
        if (d.Inicios.Count >= 5) yield return "Sueles empezar sobre las " + Entrenador.Hora(d.Inicios.OrderBy(x => x).ElementAt(d.Inicios.Count / 2)) + ".";
        if (d.DiasDeUso >= 2) yield return $"Llevamos {d.DiasDeUso} días juntos.";
        foreach ((string clave, string valor) in d.Gustos)
            if (Preguntas.FirstOrDefault(p => p.Clave == clave).Texto is { } q)
                yield return $"• {q} «{valor}»";
        if (d.Diario.Count > 0) yield return "Tu diario tiene " + Entrenador.Plural(d.Diario.Count, "día", "días") + " (escribe «diario» para verlo).";
    }

    // ---------- Cuando responde a una pregunta ----------

    /// <summary>
    /// Si Obmetro preguntó hace poco y la entrada no es una orden ni otra
    /// pregunta, la toma como respuesta: "no", nada, o un dato que guarda.
    /// </summary>
    public static Respuesta? Responder(Datos d, string entrada, DateTime ahora, Random azar)
    {
        string? pregunta = PendienteVigente(d, ahora);
        if (pregunta is null) return null;
        string raw = entrada.Trim();
        // Inputs with '?' and recognized commands go to other handlers, and the question stays
        // pending because it is cleared only after this check.
        if (raw.Length == 0 || raw.Contains('?') || Comandos.Interpretar(raw).Tipo != Tipo.Desconocido) return null;

        d.PreguntaPendiente = null;
        d.PreguntaHecha = null;
        string limpio = Comandos.Normalizar(raw).Trim('.', '!', ' ');

        // A refusal neither stores an answer nor marks the question as ignored, so it is not
        // repeated later, but SiguientePregunta can still choose it again.
        if (limpio is "no" or "nada" or "paso" or "no quiero" or "despues" or "luego" or "ahora no")
            return new Respuesta(Uno(azar, "Vale, no pasa nada", "Tranquilo, otro día me cuentas", "Sin problema"), Animo.Reposo);

        if (pregunta == "diario")
        {
            // There is one diary entry per day; a later answer on the same day overwrites it. Text
            // is cut to 300 characters.
            d.Diario[DateOnly.FromDateTime(ahora).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)] = raw.Length > 300 ? raw[..300] : raw;
            // Keys are yyyy-MM-dd, so ordering them as strings is chronological and this removes
            // the oldest day. The diary holds at most 365 days.
            if (d.Diario.Count > 365) d.Diario.Remove(d.Diario.Keys.Order().First());
            return new Respuesta(Uno(azar, "Gracias por contármelo. Lo guardé en tu diario", "Apuntado en tu diario. Descansa", "Guardado. Me gusta que me cuentes tu día"),
                Animo.Alegria) { Breve = "Guardado en tu diario" };
        }
        if (pregunta == "cumple")
        {
            // By this point the question has already been cleared, so after a date that cannot be
            // read the birthday can only be set with the order phrase.
            if (!LeerFecha(raw, out int dia, out int mes))
                return new Respuesta("No entendí la fecha. Dime, por ejemplo, «mi cumpleaños es el 5 de marzo»", Animo.Sorpresa, Accion.Ninguna, 7);
            d.CumpleDia = dia; d.CumpleMes = mes;
            return new Respuesta($"¡Apuntado! El {dia} de {Meses[mes - 1]} te felicito", Animo.Alegria);
        }

        // Answers are cut to 80 characters and stored under the question's key.
        d.Gustos[pregunta] = raw.Length > 80 ? raw[..80] : raw;
        return new Respuesta(Uno(azar, "¡Anotado! Ahora te conozco un poco más", "Me lo guardo. Gracias por contármelo", "¡Qué bien saberlo! Lo recordaré"), Animo.Alegria);
    }

    // ---------- Órdenes de vida: hablar, agenda ----------

    /// <summary>
    /// Reconoce "mi cumpleaños es el 5 de marzo", "no me hables",
    /// "agenda", "recordar dentista mañana a las 9"… Devuelve null si no
    /// se le manda nada de esto.
    /// </summary>
    public static Respuesta? Ordenes(Datos d, string entrada, DateTime ahora, Random azar)
    {
        string raw = entrada.Trim();
        string s = Comandos.Normalizar(raw).Trim('.', '!', '¡', ' ');

        // --- Su cumpleaños: "mi cumpleaños es el 5 de marzo".
        Match m = CumpleRegex().Match(s);
        // If the phrase matches but the date cannot be read, the input falls through to the other
        // orders.
        if (m.Success && LeerFecha(m.Groups["f"].Value, out int dia, out int mes))
        {
            d.CumpleDia = dia; d.CumpleMes = mes;
            return new Respuesta($"¡Apuntado! El {dia} de {Meses[mes - 1]} te felicito", Animo.Alegria);
        }

        // --- Hablar / callarse.
        if (s is "callate" or "silencio" or "no hables" or "calla" or "deja de hablar" or "no me hables")
        {
            d.Charla = false;
            return new Respuesta("Vale, me quedo en silencio. Dime «habla» cuando quieras", Animo.Reposo, Accion.Ninguna, 6) { Breve = "Me quedo en silencio" };
        }
        if (s is "habla" or "puedes hablar" or "vuelve a hablar" or "hablame" or "ya puedes hablar")
        {
            d.Charla = true;
            return new Respuesta(Uno(azar, "¡Qué bien! Tenía cosas que contarte", "¡Vuelvo a hablar!", "Gracias, el silencio me aburría"), Animo.Alegria);
        }

        // --- Preguntas del collar: activar / desactivar.
        if (s is "no me preguntes" or "deja de preguntar" or "sin preguntas" or "no me hagas preguntas")
        {
            d.Preguntas = false;
            d.PreguntaPendiente = null;
            return new Respuesta("Entendido, no te pregunto más. Dime «pregúntame» si cambias de idea", Animo.Reposo, Accion.Ninguna, 6);
        }
        if (s is "preguntame" or "hazme preguntas" or "preguntame algo" or "hazme una pregunta")
        {
            d.Preguntas = true;
            if (SiguientePregunta(d, azar) is not { } p)
                return new Respuesta("Ya me contaste todo lo que quería saber. ¡Gracias!", Animo.Alegria);
            // Asking on demand skips the random chance and the daily limit and does not add to
            // PreguntasHoy. It still resets the 45-minute spacing. On a new day it also starts the
            // count again, as Momento does, so yesterday's count does not block today's questions.
            if (d.UltimaPregunta != DateOnly.FromDateTime(ahora)) d.PreguntasHoy = 0;
            d.UltimaPregunta = DateOnly.FromDateTime(ahora);
            d.PreguntaPendiente = p.Clave;
            d.PreguntaHecha = ahora;
            d.UltimaPreguntaHora = ahora;
            return new Respuesta(p.Texto, Animo.Escucha, Accion.Ninguna, 10) with { PideRespuesta = true };
        }

        // --- Sonidos: activar / desactivar ("con sonidos", "sin sonido").
        if (s is "sonidos" or "activa sonidos" or "activar sonidos" or "con sonido" or "pon sonido" or "con sonidos" or "sonido si")
        {
            d.Sonidos = true;
            return new Respuesta("Sonidos activados: haré un ruidito suave cuando te hable", Animo.Alegria);
        }
        if (s is "sin sonido" or "sin sonidos" or "quita el sonido" or "quita sonidos" or "desactiva sonidos" or "sonido no")
        {
            d.Sonidos = false;
            return new Respuesta("Sin sonidos. Calladita me veo más bonita", Animo.Reposo);
        }

        // --- El diario: ver los últimos días, o apuntar algo suelto.
        // «diario» a secas es una orden: te enseña lo último que anotaste.
        if (s is "diario" or "mi diario" or "ver diario" or "ver mi diario")
        {
            if (d.Diario.Count == 0)
                return new Respuesta("Tu diario está vacío. De noche te pregunto cómo te fue, o escribe «diario» y lo que quieras guardar", Animo.Escucha, Accion.Ninguna, 8);
            IEnumerable<string> lineas = d.Diario.OrderByDescending(e => e.Key).Take(5).Select(e => $"• {FechaCorta(e.Key)}: {e.Value}");
            return new Respuesta("Tu diario:\n" + string.Join("\n", lineas), Animo.Escucha, Accion.Ninguna, 10) { Breve = $"Tu diario: {d.Diario.Count} días" };
        }
        // Saving a line by hand also marks the diary question as done for today.
        if (s.StartsWith("diario ", StringComparison.Ordinal) && raw.Length > 7)
        {
            string txt = raw[7..].Trim();
            d.Diario[DateOnly.FromDateTime(ahora).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)] = txt.Length > 300 ? txt[..300] : txt;
            d.UltimoDiario = DateOnly.FromDateTime(ahora);
            return new Respuesta("Guardado en tu diario de hoy", Animo.Alegria);
        }

        // --- Agenda: ver, o "agenda", "recordar X [mañana] a las N".
        if (s is "agenda" or "mi agenda" or "citas" or "mis citas" or "que tengo agendado")
        {
            // Timers are left out. Only the 6 soonest items are listed.
            List<Recordatorio> proximos = d.Recordatorios.Where(r => !r.EsTemporizador).OrderBy(r => r.Cuando).Take(6).ToList();
            if (proximos.Count == 0)
                return new Respuesta("No tienes nada agendado. Prueba «recordar dentista mañana a las 9»", Animo.Escucha, Accion.Ninguna, 8);
            return new Respuesta("Tu agenda:\n" + string.Join("\n", proximos.Select(r => "• " + Cuando(r.Cuando, ahora) + ": " + r.Texto)),
                Animo.Escucha, Accion.Ninguna, 10) { Breve = "Agenda: " + Entrenador.Plural(proximos.Count, "aviso", "avisos") };
        }

        // Anything not recognized above is tried as a reminder; Agendar returns null when it is
        // not one.
        return Agendar(d, raw, ahora);
    }

    /// <summary>
    /// This gets the raw text, not the normalized form, which is why AgendaRegex accepts accented
    /// variants and ignores case.
    /// </summary>
    private static Respuesta? Agendar(Datos d, string texto, DateTime ahora)
    {
        Match m = AgendaRegex().Match(texto);
        if (!m.Success) return null;
        string cosa = m.Groups["txt"].Value.Trim();
        if (cosa.StartsWith("que ", StringComparison.OrdinalIgnoreCase)) return null; // eso es una pregunta, no una orden
        // The regex allows at most two digits, so the hour can only be 0–23 after this check.
        if (cosa.Length == 0 || !int.TryParse(m.Groups["h"].Value, out int hora) || hora > 23) return null;
        int min = m.Groups["m"].Success ? int.Parse(m.Groups["m"].Value, CultureInfo.InvariantCulture) : 0;
        if (min > 59) return null;

        string ap = Comandos.Normalizar(m.Groups["ap"].Value);
        // "a las 3 de la tarde" becomes 15:00 and "12 pm" stays 12:00. Without a suffix, "a las 9"
        // means 9:00.
        if ((ap is "pm" or "de la tarde" or "de la noche") && hora < 12) hora += 12;
        // The pattern binds tighter than &&, so this means (am or de la mañana) and 12, giving "12
        // am" as 0:00.
        if (ap is "am" or "de la manana" && hora == 12) hora = 0;

        // The day word may come before or after the hour.
        string dia = Comandos.Normalizar(m.Groups["dia"].Success ? m.Groups["dia"].Value : m.Groups["dia2"].Value);
        // Example: at 21:30, "recordar X a las 9" is already past for today and moves to 9:00
        // tomorrow. An explicit "hoy" is not moved and gets the message below.
        DateTime cuando = ahora.Date.AddHours(hora).AddMinutes(min);
        cuando = dia switch
        {
            "manana" => cuando.AddDays(1),
            "pasado manana" => cuando.AddDays(2),
            "hoy" => cuando,
            _ => cuando <= ahora ? cuando.AddDays(1) : cuando, // sin día: hoy, o mañana si esa hora ya pasó
        };
        if (cuando <= ahora) return new Respuesta("Esa hora ya pasó hoy. ¿Lo dejamos para mañana?", Animo.Sorpresa, Accion.Ninguna, 6);

        d.Recordatorios.Add(new Recordatorio { Texto = cosa, Cuando = cuando });
        return new Respuesta("Te aviso " + Cuando(cuando, ahora) + ": " + cosa, Animo.Alegria, Accion.Ninguna, 6) { Breve = "Agendado " + Cuando(cuando, ahora) };
    }

    // Fecha humana para lo que agenda: "hoy a las 15:00" / "mañana a las 9:00" / "el 5 de marzo a las …".
    private static string Cuando(DateTime fecha, DateTime ahora)
    {
        // This counts calendar days, not 24-hour periods. The minute is zero-padded but the hour
        // is not, which gives "mañana a las 9:05".
        int dias = (fecha.Date - ahora.Date).Days;
        string di = dias switch { 0 => "hoy", 1 => "mañana", 2 => "pasado mañana", _ => $"el {fecha.Day} de {Meses[fecha.Month - 1]}" };
        return $"{di} a las {fecha.Hour}:{fecha.Minute:00}";
    }

    // La clave del diario (yyyy-MM-dd) en forma corta: "5 de marzo".
    private static string FechaCorta(string clave)
        => DateOnly.TryParseExact(clave, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly f)
            ? $"{f.Day} de {Meses[f.Month - 1]}" : clave;

    public static bool LeerFecha(string texto, out int dia, out int mes)
    {
        dia = mes = 0;
        string t = Comandos.Normalizar(texto);
        Match m = FechaRegex().Match(t);
        if (!m.Success || !int.TryParse(m.Groups["d"].Value, out dia)) return false;
        // A month name not in the list makes FindIndex return -1, so mes becomes 0 and is
        // rejected. A numeric date "5/3" is read as day/month.
        mes = m.Groups["mes"].Success
            ? Array.FindIndex(Meses, x => x == m.Groups["mes"].Value || (m.Groups["mes"].Value == "setiembre" && x == "septiembre")) + 1
            : int.Parse(m.Groups["n"].Value, CultureInfo.InvariantCulture);
        // 2024 is a leap year, so 29 February is accepted; "31/4" is rejected.
        return mes is >= 1 and <= 12 && dia >= 1 && dia <= DateTime.DaysInMonth(2024, mes);
    }

    [GeneratedRegex(@"^(?:mi cumpleanos es|mi cumple es|cumplo anos|cumplo|naci)\s+(?<f>.+)$")]
    private static partial Regex CumpleRegex();
    /// <summary>
    /// The pattern is not anchored, so the first date found anywhere in the text counts.
    /// </summary>
    [GeneratedRegex(@"(?<d>\d{1,2})\s*(?:de\s+(?<mes>enero|febrero|marzo|abril|mayo|junio|julio|agosto|septiembre|setiembre|octubre|noviembre|diciembre)|[/\-.]\s*(?<n>\d{1,2}))")]
    private static partial Regex FechaRegex();
    /// <summary>
    /// The lazy txt group leaves a trailing day word to dia. "recordar dentista mañana a las 9"
    /// gives txt "dentista", dia "mañana" and h 9.
    /// </summary>
    [GeneratedRegex(@"^(?:recordar|recu[eé]rdame|recuerda|recordatorio|agendar|agenda|cita|av[ií]same)\s+(?<txt>.+?)\s+(?:(?<dia>hoy|pasado\s+ma[ñn]ana|ma[ñn]ana)\s+)?a\s+las?\s+(?<h>\d{1,2})(?:[:.](?<m>\d{2}))?\s*(?<ap>am|pm|de la ma[ñn]ana|de la tarde|de la noche)?(?:\s+(?<dia2>hoy|pasado\s+ma[ñn]ana|ma[ñn]ana))?\s*$", RegexOptions.IgnoreCase)]
    private static partial Regex AgendaRegex();
}
