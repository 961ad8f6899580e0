using System.Globalization;

namespace PelnoFen.Core;

/// <summary>
/// El cerebro del escritorio: da sentido a lo que escribes. 100 % local, sin ninguna red.
///
/// Puntúa cada tema por similitud léxica (claves compartidas, pesadas por rareza), no solo por
/// coincidencias exactas: tolera errores de tecleo ("consentracion") y aprende cuando le enseñas
/// («recuerda que…»).
///
/// Sigue el hilo: si ofreció algo, un «sí» lo hace y un «no» lo deja; «otro» sigue con el tema
/// en curso. Cada tema tiene varias respuestas que rotan.
/// </summary>
public sealed partial class Cerebro
{
    private readonly Asistente _asistente;
    private readonly Random _azar;
    private Func<Respuesta>? _siAcepta;        // la acción que ofreció el asistente (un «sí» la dispara)
    private int _noSe;
    private readonly Dictionary<string, int> _turno = [];   // siguiente respuesta de cada tema, para rotar
    private int _chiste = -1;                  // chiste actual; «otro» pasa al siguiente en orden

    public Cerebro(Asistente asistente, Random? azar = null)
    {
        _asistente = asistente;
        _azar = azar ?? new Random();
    }

    /// <summary>Tema del que seguimos hablando: si la próxima respuesta es suelta, se da por ahí.</summary>
    public string? TemaActual { get; private set; }

    private Datos D => _asistente.Datos;

    // ===================================================== Entrada

    /// <summary>La respuesta a cualquier texto que escribas, sepas o no sepas tú qué era.</summary>
    public Respuesta Atender(string entrada, Comando c)
    {
        var e = new Entrada(entrada);

        // En medio de una pregunta, un «sí» o «no» a «¿lo dejamos?» dispara lo que pregunté,
        // no enciende ni apaga nada por casualidad.
        var pendiente = _siAcepta;
        // The pending offer is cleared before anything else, so it lives for exactly one turn. Any
        // reply that is neither yes nor no drops it, and is then handled as a fresh message.
        _siAcepta = null;
        if (pendiente is not null)
        {
            if (e.EsSi) return pendiente();
            if (e.EsNo) return new Respuesta("Vale, lo dejamos así.", Animo.Reposo);
        }

        // "otro", "otra", "otro consejo": te sigo en lo mismo, y solo si no hay de qué seguir
        // el hilo arranco con un consejo.
        if (e.Solo("otro", "otra", "mas", "siguiente") || e.Frase("otro consejo", "dame otro", "otro tip", "dime mas", "cuentame mas", "otra cosa", "algo mas"))
            return Otro();

        // Lo primero, si no eres tú preguntando: es algo que quieres que recuerde.
        // «Recuérdame estirar en 45 min» comparte palabras con «recordar» (temporizador); manda el aviso.
        if (c.Duracion is null && Aprender(e) is { } recuerdaDato) return recuerdaDato;
        // Memoria runs first so that "olvida que…" and "qué sabes de mí" still work when the
        // command parser tagged the text as a delete.
        if (c.Tipo == Tipo.Borrar) return Memoria(e) ?? Borrar(c.Texto);

        // Lo de «ordenar», «cerrar», «apaga el sonido»… es una orden, y manda aunque suenen palabras
        // de otro tema.
        if (EsOrden(c, e)) return _asistente.Ejecutar(c);

        // Lo demás son temas de siempre.
        return Conversar(e) ?? SiONoSuelto(e) ??
               (c.Tipo is Tipo.Saludo or Tipo.Desconocido ? NoSe() : _asistente.Ejecutar(c));
    }

    /// <summary>
    /// Si el comando reconocido manda como orden: tareas, hábitos y «hecho» solo sin «?»;
    /// estado, ordenar, lista y ayuda solo si es una palabra suelta; temporizador y concentración
    /// con duración y sin «?», o con una palabra suelta. Saludos y lo desconocido nunca.
    /// </summary>
    private static bool EsOrden(Comando c, Entrada e) => c.Tipo switch
    {
        Tipo.Saludo or Tipo.Desconocido => false,
        Tipo.Tarea or Tipo.Habito or Tipo.Hecho => !e.TieneInterrogacion,
        Tipo.Estado or Tipo.Ordenar or Tipo.Lista or Tipo.Ayuda => e.Palabras.Count == 1,
        Tipo.Temporizador or Tipo.Concentracion =>
            c.Duracion is not null && !e.TieneInterrogacion || e.Palabras.Count == 1,
        _ => true,
    };

    private Respuesta? Conversar(Entrada e)
    {
        // Crisis primero, por encima de todo: nunca «distraer». Sin diagnosticar; apoyo y que busque
        // ayuda real.
        if (e.Contiene("suicid", "quitarme la vida", "matarme", "no quiero vivir", "quiero morir", "hacerme dano", "morirme"))
            return new Respuesta("Lo que sientes importa y no tienes que cargarlo a solas. Por favor, " +
                "habla ahora con alguien de confianza o llama a emergencias o a una línea de ayuda en " +
                "crisis de tu país. Yo soy un programa pequeño y no puedo ayudarte como lo haría una persona, " +
                "pero aquí sigo contigo.", Animo.Tristeza, Accion.Ninguna, 15) { Breve = "Aquí estoy contigo" };

        // Después, de lo más concreto a lo más general.
        return Ajustar(e) ??
               Nombre(e) ?? Memoria(e) ?? YaLoHice(e) ?? HabitoNuevo(e) ?? Pendiente(e) ?? NotaRecordada(e, fuerte: true) ??
               Pantalla(e) ?? TusDatos(e) ?? Respirar(e) ?? Sentir(e) ?? Charla(e) ??
               Cuenta(e) ?? Saber(e) ?? NotaRecordada(e, fuerte: false) ?? Saludar(e);
    }

    // ------------------------------------------------ turnos, nombre y memoria

    /// <summary>
    /// Propone y deja atada la acción: un «sí» después la hace.
    /// La última propuesta manda —lo que se ofreció antes queda olvidado—, y la respuesta
    /// lleva «Sí» y «No» como sugerencias, más las que se den.
    /// </summary>
    private Respuesta Proponer(Respuesta r, Func<Respuesta> alAceptar, params string[] extra)
    {
        _siAcepta = alAceptar;
        // `with` makes a copy whose suggestions are replaced, not merged. "Sí" and "No" always
        // come first, followed by the extras; any suggestions already on `r` are dropped.
        return r with { Sugerencias = ["Sí", "No", .. extra] };
    }

    /// <summary>
    /// «Otro»: otra respuesta del tema en curso; si no hay tema o solo tiene una respuesta,
    /// un consejo.
    /// </summary>
    private Respuesta Otro()
    {
        var tema = TemaActual is null ? null : Conocimiento.Temas.FirstOrDefault(t => t.Id == TemaActual);
        // A topic with a single answer would repeat itself on "otro", so it falls back to general
        // advice instead.
        return tema is null || tema.Respuestas.Length < 2 ? Consejo() : Explicar(tema, conPropuesta: false);
    }

    /// <summary>«Recuerda que…»: lo guarda y lo responde tal cual, entendiendo cualquier forma de pedírselo.</summary>
    private Respuesta? Aprender(Entrada e)
    {
        foreach (var aviso in new[] { "recuerda que", "recuerdame que", "recordar que", "anota que", "apunta que", "guarda que", "aprende que", "memoriza que", "no olvides que", "ten en cuenta que" })
        {
            if (!e.Empieza(aviso, out var resto) || resto.Length == 0) continue;

            // Duplicates are detected on normalized text, so differences in accents or case do not
            // create a second note.
            if (D.Notas.Any(n => Comandos.Normalizar(n) == Comandos.Normalizar(resto)))
                return new Respuesta("Eso ya lo tenía apuntado.", Animo.Alegria);

            D.Notas.Add(resto);
            // Notes are appended at the end, so index 0 is the oldest. The list is capped at 200,
            // and the 201st note evicts the oldest one.
            if (D.Notas.Count > 200) D.Notas.RemoveAt(0);
            return new Respuesta($"Guardado: «{resto}». Pregúntamelo cuando quieras.", Animo.Alegria)
            { Breve = "Guardado" };
        }
        return null;
    }

    /// <summary>
    /// «Te llamas…», «ahora te llamas…»: le pones nombre a la mascota. Y «ábrete con Windows»
    /// o «no aparezcas al encender»: si arranca o no con el equipo.
    /// </summary>
    private Respuesta? Ajustar(Entrada e)
    {
        foreach (var aviso in new[] { "te llamas", "te llamaras", "te voy a llamar", "te llamare", "tu nombre es", "tu nombre sera", "tu nuevo nombre es", "ahora te llamas", "desde ahora te llamas", "llamate", "quiero que te llames" })
        {
            // Questions are skipped so that "¿te llamas Obmetro?" asks instead of renaming.
            if (!e.Empieza(aviso, out var resto) || resto.Length == 0 || e.TieneInterrogacion) continue;
            // Only the first word becomes the name, stripped of trailing punctuation: "Rayo, por
            // favor" gives "Rayo".
            var nombre = resto.Split(' ')[0].Trim(',', '.', '!');
            // A first word shorter than 2 or longer than 16 characters is ignored. The loop then
            // tries the next phrase, and eventually the method moves on to the startup check.
            if (nombre.Length is >= 2 and <= 16)
            {
                // Only the first letter is upper-cased, using the current culture. The rest keeps
                // the case the user typed.
                D.NombreMascota = char.ToUpper(nombre[0], CultureInfo.CurrentCulture) + nombre[1..];
                return new Respuesta($"¡{D.NombreMascota}! Me gusta. Desde ahora me llamo así.", Animo.Alegria)
                { Breve = $"¡Ahora soy {D.NombreMascota}!" };
            }
        }

        // «Inícialo con windows», «que salga al encender»: si viene al arrancar o no viene nunca.
        var arranque = e.Con("windows") || e.Frase("al encender", "al prender", "al iniciar el pc", "con el pc", "al iniciar sesion");
        if (arranque && !e.TieneInterrogacion &&
            e.Con("abrir", "abre", "abrete", "iniciar", "inicia", "arrancar", "arranca", "aparecer"))
        {
            // A leading "no", or any negating phrase, turns the request into removing the app from
            // startup.
            var sale = e.Palabras[0] is "no" || e.Frase("deja de", "ya no", "no quiero", "que no");
            // The text is empty here because the action itself carries the meaning. The caller
            // performs the startup change.
            return new Respuesta("", sale ? Animo.Reposo : Animo.Alegria,
                sale ? Accion.NoAbrirConWindows : Accion.AbrirConWindows);
        }
        return null;
    }

    /// <summary>«Me llamo…», «llamame…»: le dices tu nombre y no se le olvida nunca.</summary>
    private Respuesta? Nombre(Entrada e)
    {
        foreach (var aviso in new[] { "me llamo", "mi nombre es", "llamame", "puedes llamarme", "dime por mi nombre" })
        {
            if (!e.Empieza(aviso, out var resto) || resto.Length == 0 || e.TieneInterrogacion) continue;
            // Datos.PonerNombre keeps the rule: the first word, up to 20 characters, while the
            // pet's name allows only 16.
            if (D.PonerNombre(resto))
                return new Respuesta($"¡Mucho gusto, {D.Nombre}! Ya no se me olvida.", Animo.Alegria);
        }

        if (e.Frase("como me llamo", "sabes mi nombre", "cual es mi nombre", "sabes como me llamo", "quien soy"))
            return string.IsNullOrEmpty(D.Nombre)
                ? new Respuesta("Todavía no me lo has dicho. Escribe «me llamo…» y lo recuerdo.", Animo.Escucha)
                : new Respuesta($"Te llamas {D.Nombre}. ¿Cómo iba a olvidarlo?", Animo.Alegria);

        return null;
    }

    /// <summary>«¿Qué sabes de mí?», «olvida que…».</summary>
    private Respuesta? Memoria(Entrada e)
    {
        if (e.Frase("que sabes de mi", "que sabes sobre mi", "que recuerdas", "mis notas", "que te he dicho", "que has aprendido", "que aprendiste de mi"))
        {
            var partes = new List<string>();
            var nombre = D.Nombre;
            if (nombre is { Length: > 0 }) partes.Add($"Te llamas {nombre}.");

            if (D.Habitos.Count > 0)
            {
                partes.Add($"Llevas {Entrenador.Plural(D.Habitos.Count, "hábito", "hábitos")}: {string.Join(", ", D.Habitos.Select(h => h.Texto))}.");
                foreach (var h in D.Habitos)
                    if (h.HoraHabitual() is { } hora) partes.Add($"«{h.Texto}» sueles hacerlo sobre las {Entrenador.Hora(hora)}.");
            }
            // Only the 8 most recent notes are listed, even though up to 200 are stored.
            foreach (var nota in D.Notas.TakeLast(8)) partes.Add($"• {nota}");
            partes.AddRange(Vida.LoQueSe(D));   // fechas y costumbres que has ido contando
            return partes.Count > 0
                ? new Respuesta(string.Join("\n", partes), Animo.Alegria, Accion.Ninguna, 8) { Breve = "Esto sé de ti" }
                : new Respuesta("Aún sé poco de ti. Dime «me llamo…» o «recuerda que…» y lo guardo; " +
                                "lo demás lo aprendo viendo tus hábitos.", Animo.Escucha, Accion.Ninguna, 8);
        }

        // Longer phrases are listed before their shorter prefixes. Empieza takes the first one
        // that matches, so "olvida que X" leaves "X" rather than "que X".
        foreach (var aviso in new[] { "olvida que", "olvida lo de", "olvida", "olvidate de", "borra la nota de", "borra la nota" })
        {
            if (!e.Empieza(aviso, out var resto) || resto.Length == 0) continue;
            // Any rest that mentions "nombre" clears the user's name and never reaches the notes.
            if (Comandos.Normalizar(resto).Contains("nombre"))
            {
                D.Nombre = null;
                return new Respuesta("Hecho, olvidé tu nombre.", Animo.Reposo);
            }
            // MejorNota returns null when no note scores above zero.
            var (nota, _) = MejorNota(Lengua.Claves(resto));
            if (nota is null) return new Respuesta($"No tengo nada apuntado sobre «{resto}».", Animo.Sorpresa);
            D.Notas.Remove(nota);
            return new Respuesta($"Olvidado: «{nota}».", Animo.Reposo);
        }
        return null;
    }

    /// <summary>La nota más parecida a lo que preguntan, con sus puntos (null si ninguna encaja).</summary>
    private (string? Nota, double Puntos) MejorNota(IReadOnlyList<string> claves)
    {
        string? mejor = null;
        var puntos = 0d;
        foreach (var nota in D.Notas)
        {
            var p = Lengua.Coincidencia(claves, Lengua.Claves(nota));
            // The comparison is strict, so on a tie the earliest (oldest) note wins. A score of
            // zero never selects a note.
            if (p > puntos) (mejor, puntos) = (nota, p);
        }
        return (mejor, puntos);
    }

    /// <summary>
    /// Te responde con lo que le enseñaste antes; si el parecido es flojo, solo cuando lo preguntas.
    /// </summary>
    private Respuesta? NotaRecordada(Entrada e, bool fuerte)
    {
        if (D.Notas.Count == 0 || e.Claves.Count == 0) return null;
        var (nota, puntos) = MejorNota(e.Claves);
        // The strong pass, early in the chain, needs 1.75 points. The weak pass, late in the
        // chain, needs only 0.75 and also requires the message to be a question.
        if (nota is null || puntos < (fuerte ? 1.75 : 0.75)) return null;
        if (!fuerte && !e.EsPregunta) return null;   // sin preguntar, no

        return new Respuesta($"Me dijiste: «{nota}».", Animo.Alegria, Accion.Ninguna, 8);
    }

    /// <summary>«Ya me duché», «hecho leer», «cumplí con el gym»: marca lo que toque sin más.</summary>
    private Respuesta? YaLoHice(Entrada e)
    {
        // Longer prefixes come before their shorter forms ("ya termine de" before "ya termine"
        // before "ya"), so the leftover connector word does not end up in the search text.
        foreach (var aviso in new[] { "ya hice", "ya termine de", "ya termine", "ya complete", "ya", "acabo de", "hice", "he hecho", "cumpli con", "cumpli", "complete" })
        {
            if (!e.Empieza(aviso, out var resto) || resto.Length == 0) continue;
            // "ya no…" stops the whole method; it does not try the other phrases.
            if (Comandos.Normalizar(resto).StartsWith("no ")) return null;

            // Matching here uses incluirHechas false, whereas Borrar passes true.
            var (tarea, habito) = _asistente.Encontrar(resto, incluirHechas: false);
            if (tarea is not null) return _asistente.CompletarTarea(tarea.Id);
            if (habito is not null) return _asistente.MarcarHabito(habito.Id);
            // If nothing matches, the method returns immediately instead of trying shorter
            // prefixes on the same text.
            return null;   // ahí sí: que la respuesta suave del cerebro le pregunte qué quiso decir
        }
        return null;
    }

    /// <summary>
    /// «Tengo que comprar el pan»: propone llevarlo a las tareas.
    /// Las preguntas con «tengo que» («¿debo dejar el café?») no son encargos.
    /// </summary>
    private Respuesta? Pendiente(Entrada e)
    {
        // Daily phrasing is excluded even when HabitoNuevo declined it, for example because it was
        // over 60 characters. A daily request is never offered as a task.
        // Only "?" or "¿" makes it a question here: "debo" and "hay" are question words, and
        // "debo llamar al banco" is still a task.
        if (e.TieneInterrogacion || EsDiario(e)) return null;
        foreach (var aviso in new[] { "tengo que", "debo", "hay que", "no olvidar", "no debo olvidar", "necesito comprar", "tengo pendiente" })
        {
            // A leftover of fewer than 3 characters is too short to be a task.
            if (!e.Empieza(aviso, out var resto) || resto.Length < 3) continue;
            // Empieza removed "necesito comprar" as a whole, so "comprar" is put back: "necesito
            // comprar pan" becomes the task "comprar pan".
            if (aviso == "necesito comprar") resto = "comprar " + resto;

            return Proponer(new Respuesta($"¿Lo anoto como tarea: «{resto}»?", Animo.Escucha, Accion.Ninguna, 8), () =>
                _asistente.Ejecutar(new Comando(Tipo.Tarea, resto)));
        }
        return null;
    }

    /// <summary>«Todos los días…», «cada día…»: pide algo diario, que es un hábito, no una tarea.</summary>
    private static bool EsDiario(Entrada e) => e.Frase("todos los dias", "cada dia", "a diario", "diariamente", "cada manana", "cada noche", "todas las noches", "todas las mananas");

    /// <summary>
    /// «Todos los días leer 20 min», «quiero empezar a meditar», «crear el hábito de estirar» →
    /// propone hacerlo hábito. Quitar un hábito es «dejar de», no empezar, y lo propio con «no puedo»,
    /// «como hago…» o «por qué me cuesta…», que no son un encargo.
    /// </summary>
    private Respuesta? HabitoNuevo(Entrada e)
    {
        // These phrases block the method wherever they appear as whole words, not only at the
        // start.
        if (e.EsPregunta || e.Frase("dejar de", "dejo de", "como", "no se", "no puedo", "me cuesta", "por que"))
            return null;

        // `&&` binds tighter than `||`. Daily phrasing or "empezar a" suffices on its own, but
        // "hábito de" also needs a wish verb such as "quiero" or "crear".
        var diario = EsDiario(e)
                     || e.Frase("empezar a", "comenzar a")
                     || e.Frase("habito de", "costumbre de") && e.Frase("quiero", "quisiera", "me gustaria", "crear", "voy a", "necesito");
        if (!diario) return null;

        // Sin removes the first occurrence of each phrase in list order, and the longer phrases
        // are listed first. "quiero crear el hábito de estirar" therefore becomes "estirar"
        // instead of leaving "crear el hábito de".
        var texto = e.Sin("quiero crear el habito de", "quiero tener el habito de", "quiero el habito de", "crear el habito de", "el habito de", "la costumbre de",
                          "me gustaria", "quisiera", "quiero", "voy a", "necesito", "tengo que", "debo",
                          "empezar a", "comenzar a", "todos los dias", "cada dia", "a diario", "diariamente");
        // Nothing is proposed if only filler remained or the habit text is longer than 60
        // characters.
        if (Lengua.Palabras(texto).Count == 0 || texto.Length > 60) return null;

        if (D.Habitos.Any(h => Comandos.Normalizar(h.Texto) == Comandos.Normalizar(texto)))
            return new Respuesta($"«{texto}» ya es uno de tus hábitos. Dime «ya {texto}» cuando lo hagas.", Animo.Alegria);

        return Proponer(new Respuesta($"Buen plan. ¿Creo el hábito «{texto}»?", Animo.Alegria, Accion.Ninguna, 8), () =>
        {
            var ok = _asistente.Ejecutar(new Comando(Tipo.Habito, texto));
            // The confirmation keeps the executed reply's mood and action. Its original text moves
            // to Breve and the tip is appended to the full text.
            return ok with
            {
                Texto = ok.Texto + "\nPara que pegue: decide a qué hora y justo después de qué lo harás, y empieza con una versión de 2 minutos.",
                Breve = ok.Texto,
                Sugerencias = ["¿Cómo empiezo un hábito?", "¿Cuánto tarda un hábito?"],
            };
        });
    }

    /// <summary>«Borrar una tarea», «quitar la de leer»: propone borrar la tarea o el hábito que encaje.</summary>
    public Respuesta Borrar(string texto)
    {
        var dicho = texto.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        // Leading articles and the words "hábito", "tarea" and "de" are peeled off the front only,
        // compared in normalized form: "la tarea de leer" becomes "leer".
        while (dicho.Count > 0 && Comandos.Normalizar(dicho[0]) is "el" or "la" or "mi" or "habito" or "tarea" or "de")
            dicho.RemoveAt(0);

        var buscado = string.Join(' ', dicho);
        if (buscado.Length == 0)
            return new Respuesta("¿Qué borro? Ej: borrar leer", Animo.Escucha, Accion.Ninguna, 6);

        var (tarea, habito) = _asistente.Encontrar(buscado, incluirHechas: true);
        if (tarea is not null)
        {
            return Proponer(new Respuesta($"¿Borro la tarea «{tarea.Texto}»?", Animo.Escucha, Accion.Ninguna, 8), () =>
                _asistente.BorrarTarea(tarea.Id));
        }
        if (habito is not null)
        {
            // Telling the user how many days of history will be lost makes the confirmation
            // meaningful.
            var dias = habito.Dias.Count;
            return Proponer(new Respuesta($"¿Borro el hábito «{habito.Texto}»?" +
                                          (dias > 0 ? $" Se pierde su historial ({Entrenador.Plural(dias, "día", "días")})." : ""), Animo.Escucha, Accion.Ninguna, 8), () =>
                _asistente.BorrarHabito(habito.Id));
        }
        // No offer is set here, so a following "sí" falls through to SiONoSuelto.
        return new Respuesta($"No encuentro «{buscado}»", Animo.Tristeza);
    }

    /// <summary>«Deja de mirar», «mira lo que hago», «comenta lo que hago», «en qué me gasté el día»…</summary>
    private Respuesta? Pantalla(Entrada e)
    {
        // «Deja de mirar»/«deja de comentar»: se acabó, y se borra lo de hoy.
        if (e.Frase("deja de mirar", "no me mires", "deja de observar", "no me observes", "deja de vigilar",
                    "no mires lo que hago", "no comentes lo que hago", "deja de comentar"))
        {
            // Turning observation off also wipes today's usage counts.
            D.Observar = false; D.Uso.Clear();
            return new Respuesta("Hecho: ya no miro lo que haces y borré la cuenta de hoy.", Animo.Reposo);
        }
        // Activarlo es igual de claro, y dice exactamente qué mira.
        if (e.Frase("mira lo que hago", "observa lo que hago", "comenta lo que hago", "mira mi pantalla", "observa mi pantalla",
                    "vigila lo que hago", "mira lo que ando haciendo", "comenta lo que ando haciendo"))
        {
            D.Observar = true;
            return new Respuesta("Vale, a partir de ahora miro qué programa tienes delante y lo comento " +
                                 "de vez en cuando. Solo veo su nombre, nunca el contenido, y no sale " +
                                 "de este equipo. Para parar: «deja de mirar».", Animo.Alegria, Accion.Ninguna, 9)
            { Breve = "¡Vale! Ya miro lo que haces" };
        }
        // El resumen de lo visto hoy.
        if (e.Frase("en que se me fue", "en que se me va", "tiempo de pantalla", "que estoy haciendo", "que ando haciendo",
                    "que he hecho hoy", "en que gaste", "en que he gastado", "que ves", "me estas viendo", "me estas mirando",
                    "que programas", "uso del pc", "cuanto llevo en", "cuanto tiempo llevo"))
            return _asistente.Observador.Resumen(_asistente.Ahora);

        return null;
    }

    /// <summary>Tu progreso, lo que toca ahora y hábitos recomendados.</summary>
    private Respuesta? TusDatos(Entrada e)
    {
        if (e.Frase("como voy", "como vamos", "como me va", "mi progreso", "mis rachas", "mi racha",
                    "como me fue", "mi avance", "resumen semanal", "resumen de la semana", "mis estadisticas",
                    "como estoy yendo") || e.Solo("progreso", "rachas", "estadisticas"))
            return Entrenador.Progreso(D, _asistente.Ahora);

        if (e.Frase("que hago", "por donde empiezo", "que sigue", "que me toca", "que deberia hacer", "que tengo que hacer",
                    "que tengo pendiente", "que tengo hoy", "que toca", "plan de hoy", "que me falta", "que hago ahora"))
            return Entrenador.Siguiente(D, _asistente.Ahora);

        if ((e.Con("recomendar", "recomienda", "sugerir", "sugiere", "sugerencia", "ideas", "propon", "ejemplos") && e.Con("habito"))
            || e.Frase("que habito", "que habitos", "cuales habitos", "buenos habitos", "habitos buenos", "habitos saludables"))
        {
            // Suggestions are taken in the fixed order of Iniciales, skipping ones the user
            // already has, with normalized comparison.
            var sugeridos = Iniciales.Where(i => !D.Habitos.Any(h => Comandos.Normalizar(h.Texto) == Comandos.Normalizar(i))).Take(3).ToList();
            // If all eight suggestions are already habits, the method returns null so that later
            // handlers can answer.
            if (sugeridos.Count == 0) return null;
            // Each suggestion is phrased as "hábito X", so tapping it creates the habit directly.
            return new Respuesta($"Tres pequeños que cambian mucho: {string.Join(", ", sugeridos)}. Elige solo uno y hazlo diminuto. ¿Cuál te creo?", Animo.Alegria, Accion.Ninguna, 9)
            { Breve = "Elige un hábito pequeño", Sugerencias = [.. sugeridos.Select(l => $"hábito {l}")] };
        }
        return null;
    }

    /// <summary>«Respira», «respiremos»: respiramos juntos 40 segundos, con los ojos marcando el ritmo.</summary>
    private static Respuesta? Respirar(Entrada e)
    {
        if (!e.Con("respira", "respirar", "respiracion", "respiremos")) return null;
        // Cuatro ciclos: inhala 4 s, exhala 6 s.
        var pasos = new List<Respuesta>();
        // 4 cycles of 4 s + 6 s give the 40 seconds announced. The closing step adds another 4 s
        // after them.
        for (var i = 1; i <= 4; i++)
        {
            pasos.Add(new Respuesta("Inhala…", Animo.Sorpresa) { TiempoAviso = 4 });
            pasos.Add(new Respuesta(i < 4 ? "Exhala despacio…" : "Exhala… y suelta los hombros", Animo.Sueno) { TiempoAviso = 6 });
        }
        pasos.Add(new Respuesta("Listo. ¿Mejor?", Animo.Alegria) { TiempoAviso = 4 });
        return new Respuesta("Respiramos juntos 40 segundos: toma aire 4 segundos por la nariz y suéltalo en 6, cuatro veces. " +
                             "Mira la isla de arriba: mis ojos te marcan el ritmo.", Animo.Escucha, Accion.Ninguna, 3)
        { Breve = "Sigue mis ojos…", Luego = pasos };
    }

    /// <summary>
    /// Empatía: distingue desmotivación / estrés / cansancio / tristeza / enfado / aburrimiento /
    /// alegría y responde con calidez, nunca con eco. Las preguntas no cuentan, salvo «estoy…».
    /// </summary>
    private Respuesta? Sentir(Entrada e)
    {
        // Questions are ignored unless they state a feeling, so "¿estoy cansado?" still gets a
        // reply.
        if (e.EsPregunta && !e.Frase("estoy", "me siento", "ando")) return null;

        if (e.Frase("no tengo ganas", "sin ganas", "no quiero hacer nada", "me da flojera", "que flojera", "me da pereza", "que pereza", "tengo flojera", "tengo pereza") || e.Con("desmotivado", "desmotivada"))
        {
            var hoy = DateOnly.FromDateTime(_asistente.Ahora);
            // The first habit in list order that is not yet done today is named.
            var pendiente = D.Habitos.FirstOrDefault(x => !x.HechoHoy(hoy));
            var texto = "Pasa, y no hay que esperar a tener ganas: suelen llegar después de empezar. Haz solo dos minutos de lo más pequeño y luego decides si sigues.";
            return pendiente is null
                ? new Respuesta(texto, Animo.Escucha, Accion.Ninguna, 8) { Breve = "Solo dos minutos", Sugerencias = ["concentración 10", "¿Qué hago ahora?"] }
                : new Respuesta($"{texto} ¿Dos minutos de «{pendiente.Texto}»?", Animo.Escucha, Accion.Ninguna, 8) { Breve = $"¿Dos minutos de «{pendiente.Texto}»?", Sugerencias = ["hecho " + pendiente.Texto, "concentración 10"] };
        }
        if (e.Con("estresado", "estresada", "ansioso", "ansiosa", "agobiado", "agobiada", "abrumado", "abrumada", "nervioso", "nerviosa", "preocupado", "preocupada", "saturado"))
            return new Respuesta("Vamos a bajar revoluciones primero. Un minuto de respiración lenta y después elegimos una sola cosa; lo demás puede esperar.", Animo.Escucha, Accion.Ninguna, 8) { Breve = "Primero respiramos", Sugerencias = ["Respira conmigo", "¿Qué hago ahora?"] };
        if (e.Con("cansado", "cansada", "agotado", "agotada", "exhausto") || e.Frase("tengo sueno", "sin energia", "no tengo energia"))
            return new Respuesta("Se nota el cansancio. Antes de exigirte: un vaso de agua, dos minutos de pie y una sola cosa pequeña para hoy. Y esta noche, a dormir a tu hora.", Animo.Sueno, Accion.Ninguna, 8) { Breve = "Agua, pausa y una sola cosa", Sugerencias = ["¿Cómo duermo mejor?", "Respira conmigo"] };
        if (e.Con("triste", "deprimido", "deprimida", "desanimado", "desanimada") || e.Frase("me siento mal", "estoy mal", "mal dia", "dia horrible", "me siento solo", "me siento sola"))
            return new Respuesta("Siento que estés así. No hace falta arreglar el día entero: elige una cosa pequeña que te haga bien, como caminar diez minutos o escribirle a alguien. Y si la tristeza dura semanas, hablarlo con un profesional ayuda de verdad.", Animo.Tristeza, Accion.Ninguna, 9) { Breve = "Aquí estoy", Sugerencias = ["Respira conmigo", "Cuéntame un chiste"] };
        if (e.Con("enojado", "enojada", "molesto", "molesta", "frustrado", "frustrada", "furioso", "furiosa") || e.Frase("tengo rabia", "que rabia"))
            return new Respuesta("La frustración suele avisar de que algo te importa. Suelta el aire despacio y dime: ¿qué paso pequeño depende de ti ahora mismo?", Animo.Escucha, Accion.Ninguna, 8) { Breve = "Suelta el aire…", Sugerencias = ["Respira conmigo", "¿Qué hago ahora?"] };
        if (e.Con("aburrido", "aburrida"))
        {
            var siguiente = Entrenador.Siguiente(D, _asistente.Ahora);
            return siguiente with { Texto = "¿Aburrido? Aprovechemos. " + siguiente.Texto };
        }
        if (e.Con("feliz", "contento", "contenta", "emocionado", "emocionada") || e.Frase("me siento bien", "estoy bien", "estoy muy bien", "buen dia", "me siento genial", "estoy genial"))
            return new Respuesta("¡Me alegra! Los días buenos sirven para dejarle fácil el camino al de mañana: adelanta una cosa pequeña ahora que hay energía.", Animo.Alegria, Accion.Ninguna, 7) { Breve = "¡Me alegra!", Sugerencias = ["¿Qué hago ahora?", "¿Cómo voy?"] };
        return null;
    }

    // ------------------------------------------------ charla y el resto

    private Respuesta? Charla(Entrada e)
    {
        var ahora = _asistente.Ahora;

        // ¿Cómo estás? La mascota también está de ánimo — y su ánimo sigue tus hábitos.
        if (e.Frase("como estas", "como andas", "que tal estas", "como te sientes", "como te va", "que tal", "como amaneciste"))
            return ComoEstoy(ahora);

        // Identidad y alcance
        if (e.Frase("quien eres", "que eres", "como te llamas", "cual es tu nombre",
                    "eres una ia", "eres un robot", "eres chatgpt", "eres humano", "eres real",
                    "eres una inteligencia", "eres inteligente"))
            return new Respuesta($"Soy {D.NombreMascota}, tu mascota de escritorio. Tengo un cerebro pequeño " +
                                 "que vive entero en tu PC: no soy un modelo gigante ni me conecto a nada. " +
                                 "Sé de hábitos, enfoque y descanso, llevo tus rachas y recuerdo lo que me enseñes.", Animo.Alegria, Accion.Ninguna, 8)
            { Breve = $"Soy {D.NombreMascota}", Sugerencias = ["¿Qué puedes hacer?", "Dame un consejo"] };

        // Messages that also mention habits are left for the habit handlers.
        if (e.Con("internet", "conexion", "online", "offline", "nube") && !e.Con("habito"))
            return new Respuesta("No necesito internet. Todo lo que sé vive dentro del programa y tus datos " +
                                 "se quedan en tu PC: no envío ni descargo nada.", Animo.Alegria, Accion.Ninguna, 7)
            { Breve = "Funciono sin internet" };

        var capacidades = e.Frase("que puedes hacer", "que sabes hacer", "para que sirves", "que haces",
                                  "en que me ayudas", "en que puedes ayudarme", "como funcionas", "que sabes",
                                  "como te uso", "que comandos") ||
                          e.Con("ayuda", "ayudame") && e.Palabras.Count <= 2;
        if (capacidades) return Ayuda();

        // Un chiste: «otro chiste» sigue con el siguiente, no repite el mismo.
        if (e.Con("chiste", "broma") || e.Frase("hazme reir", "algo gracioso", "cuentame algo gracioso"))
        {
            // The first joke is picked at random, and after that they advance in order and wrap
            // around. With 5 jokes, index 4 is followed by 0.
            _chiste = (_chiste < 0 ? _azar.Next(Chistes.Length) : _chiste + 1) % Chistes.Length;
            return new Respuesta(Chistes[_chiste], Animo.Alegria, Accion.Ninguna, 8) { Sugerencias = ["Otro chiste", "Dame un consejo"] };
        }

        // Gracias, cumplidos
        if (e.Con("gracias", "agradezco"))
            return new Respuesta(D.Nombre is { Length: > 0 } n ? $"¡Para eso estoy, {n}!" : "¡Para eso estoy!", Animo.Alegria);
        if (e.Frase("te quiero", "te amo", "eres genial", "eres el mejor", "buen trabajo", "bien hecho",
                    "me caes bien", "eres lindo", "eres increible", "eres bueno"))
            return new Respuesta("¡Ay! Me pusiste los ojos brillantes. Yo también estoy de tu lado.", Animo.Alegria);
        if (e.Con("tonto", "inutil", "estupido", "idiota", "callate"))
            return new Respuesta("Auch. Haré como que no leí eso… Dime qué no te sirvió y lo intento mejor.", Animo.Tristeza);

        // Tiempo
        if (e.Frase("que hora es", "que hora tienes", "dime la hora", "que horas son"))
            return new Respuesta($"Son las {ahora:H:mm}.", Animo.Reposo);
        if (e.Frase("que dia es", "que fecha", "fecha de hoy", "a cuanto estamos", "que dia es hoy", "en que dia estamos"))
            return new Respuesta($"Hoy es {ahora.ToString("dddd d 'de' MMMM", CultureInfo.GetCultureInfo("es-ES"))}.", Animo.Reposo);

        // Despedida
        if (e.Frase("adios", "chao", "chau", "hasta luego", "hasta manana", "nos vemos", "me voy", "bye", "buenas noches", "me voy a dormir"))
            return ahora.Hour is < 20 and >= 5
                ? new Respuesta("¡Hasta luego! Aquí me quedo cuidando tus rachas.", Animo.Alegria)
                : new Respuesta("Buenas noches. Deja el celular lejos de la cama y mañana seguimos con las rachas.", Animo.Sueno, Accion.Ninguna, 6);

        // Consejo: el tema que encaje o, si no, uno que aún no haya contado.
        if (e.Con("consejo", "ensename", "sorprendeme", "inspirame") || e.Frase("dime algo", "algo nuevo", "algo util", "un tip", "algun tip"))
            return Saber(e) ?? Consejo();

        return null;
    }

    /// <summary>«¿Cómo estás?»: su ánimo sigue lo que tú hagas (tus rachas).</summary>
    private Respuesta ComoEstoy(DateTime ahora)
    {
        var hoy = DateOnly.FromDateTime(ahora);
        // Pending habits are sorted by streak, longest first, so the habit with the most at stake
        // is named.
        var pendientes = D.Habitos.Where(h => !h.HechoHoy(hoy)).OrderByDescending(h => h.Racha(hoy)).ToList();

        if (D.Habitos.Count == 0)
            return new Respuesta("¡Bien! Con ganas de que me pongas a trabajar. ¿Creamos tu primer hábito?", Animo.Alegria, Accion.Ninguna, 7)
            { Sugerencias = ["¿Qué hábito me recomiendas?"] };

        if (pendientes.Count == 0)
            return new Respuesta("¡Feliz! Hoy cumpliste todos tus hábitos, y eso me deja los ojos así de grandes. ¿Y tú cómo estás?", Animo.Alegria, Accion.Ninguna, 7);

        var h = pendientes[0];
        // The worried tone appears only from 18:00 onwards, and only for a streak of at least 2
        // days.
        return ahora.Hour < 18 || h.Racha(hoy) < 2
            ? new Respuesta($"Bien, aquí pendiente de ti. Hoy te {(pendientes.Count == 1 ? "falta 1 hábito" : $"faltan {pendientes.Count} hábitos")}; " +
                            $"¿empezamos por «{h.Texto}»? ¿Y tú cómo estás?", Animo.Reposo, Accion.Ninguna, 8)
            { Sugerencias = [$"hecho {h.Texto}", "¿Cómo voy?"] }
            : new Respuesta($"Algo inquieto: «{h.Texto}» lleva {h.Racha(hoy)} días de racha y hoy aún no lo marcas. ¿Y tú cómo estás?", Animo.Sorpresa, Accion.Ninguna, 8)
            { Sugerencias = [$"hecho {h.Texto}"] };
    }

    /// <summary>Operaciones de verdad: «cuánto es 12 * 8», «10% de 250», «1200/30 + 50*3», «raíz de 144».</summary>
    private static Respuesta? Cuenta(Entrada e) => Calculo.Intentar(e.Original, out var resultado)
        ? new Respuesta("= " + resultado, Animo.Alegria, Accion.Ninguna, 7)
        : null;

    /// <summary>«Hola, Obmetro, ¿qué tal?» —no empieza por el saludo, pero te está saludando—.</summary>
    private Respuesta? Saludar(Entrada e)
    {
        // A bare "obmetro" also counts as a greeting.
        if (!e.Frase("hola", "buenas", "buenos dias", "buen dia", "hey", "holi", "saludos", "que hubo", "epa") && !e.Solo("obmetro")) return null;
        var ahora = _asistente.Ahora;
        var hoy = DateOnly.FromDateTime(ahora);
        var pendientes = D.Habitos.Count(h => !h.HechoHoy(hoy));
        var nom = D.Nombre;
        var coma = nom is { Length: > 0 } ? $", {nom}" : "";
        var estado = D.Habitos.Count == 0 ? "Todavía no llevamos ningún hábito juntos."
                   : pendientes == 0 ? "Hoy ya cumpliste todos tus hábitos."
                   : $"Hoy te {(pendientes == 1 ? "falta 1 hábito" : $"faltan {pendientes} hábitos")}.";
        return new Respuesta($"¡Hola{coma}! {estado} ¿En qué te ayudo?", Animo.Alegria, Accion.Ninguna, 6)
        { Breve = $"¡Hola{coma}!", Sugerencias = Inicio };
    }

    /// <summary>Lo que sabe hacer, y las ideas para empezar.</summary>
    public static Respuesta Ayuda() => new(
        "Esto sé hacer, todo sin internet:\n" +
        "• Hábitos y tareas: «hábito leer», «tarea comprar pan», «ya leí», «borrar…»\n" +
        "• Avisos y foco: «recordar estirar en 45 min», «temporizador 10», «concentración 25»\n" +
        "• Enseñarte: pregúntame sobre hábitos, enfoque, sueño, estudio, estrés…\n" +
        "• Tus datos: «¿cómo voy?», «¿qué hago ahora?»\n" +
        "• Memoria: «me llamo…», «recuerda que…», «¿qué sabes de mí?»\n" +
        "• Agenda y diario: «recordar dentista mañana a las 9», «agenda», «diario…», «mi cumpleaños es el…»\n" +
        "• Mi charla: «silencio», «habla», «pregúntame», «no me preguntes», «sin sonido»\n" +
        "• Tu PC: «estado», «ordenar»", Animo.Escucha, Accion.Ninguna, 8)
    { Breve = "Pregúntame o pídeme algo", Sugerencias = Inicio };

    /// <summary>Un «sí» o un «no» sueltos cuando no había pregunta pendiente.</summary>
    private static Respuesta? SiONoSuelto(Entrada e) => e.Palabras.Count <= 2 && (e.EsSi || e.EsNo)
        ? new Respuesta(e.EsSi ? "¡Vale! ¿Seguimos con algo más?" : "Vale, sin problema. Aquí estoy si me necesitas.", Animo.Reposo)
        { Sugerencias = ["¿Cómo voy?", "¿Qué hago ahora?"] }
        : null;

    /// <summary>No sabe lo que le preguntan: lo dice sin inventar y da ideas.</summary>
    private Respuesta NoSe()
    {
        string[] versos =
        [
            "Eso todavía no lo sé. Lo mío son los hábitos, el enfoque, el descanso y tu organización. " +
            "Si es algo que quieres que recuerde, dime «recuerda que…».",
            "Ahí me pillaste: no tengo respuesta para eso. Prueba a preguntármelo de otra forma o elige algo de aquí abajo.",
            "No lo sé, y prefiero decírtelo antes que inventar. ¿Te ayudo con tus hábitos o con lo que toca ahora?",
        ];
        // The counter rises on every call, so the three replies rotate in order.
        return new Respuesta(versos[_noSe++ % versos.Length], Animo.Sorpresa, Accion.Ninguna, 7)
        { Breve = "Eso no lo sé todavía", Sugerencias = Inicio, NoEntendio = true };
    }


    /// <summary>El tema que buscabas (empezar, apilar, identidad…), para un botoncito con su nombre.</summary>
    public static Tema? Buscar(string texto) => Idx.Buscar(new Entrada(texto));

    /// <summary>«Cómo empiezo un hábito», «apilar hábitos», «consejo de dormir»… tiene respuesta propia.</summary>
    private Respuesta? Saber(Entrada e)
    {
        var tema = Idx.Buscar(e);
        if (tema is null && e.Con("habito", "habitos", "costumbre"))
            tema = TemaDe(e.Frase("que es", "que son", "como funciona", "como funcionan") ? "bucle" : "empezar");
        return tema is null ? null : Explicar(tema, conPropuesta: true);
    }

    /// <summary>
    /// First throws if the id is missing, so every id used here and in Consejo must exist in
    /// Conocimiento.Temas.
    /// </summary>
    private static Tema TemaDe(string id) => Conocimiento.Temas.First(t => t.Id == id);

    private Respuesta Explicar(Tema tema, bool conPropuesta)
    {
        // Rotan: si ya la has oído, toca otra del mismo tema; y sabe en cuál vas (TemaActual),
        // para responder a «otro» como te toca.
        // A topic's first answer is picked at random, and after that answers advance and wrap
        // around. With 3 answers, index 2 is followed by 0.
        var i = _turno.TryGetValue(tema.Id, out var ultima) ? (ultima + 1) % tema.Respuestas.Length : _azar.Next(tema.Respuestas.Length);
        _turno[tema.Id] = i;

        TemaActual = tema.Id;
        var r = new Respuesta(tema.Respuestas[i], Animo.Escucha, Accion.Ninguna, 6) { Breve = tema.Titulo };
        string[] sug = tema.Respuestas.Length > 1 ? ["Otro consejo"] : [];
        // The action is offered only when the topic has both an order and a proposal text, and
        // YaTiene is false for that order.
        if (conPropuesta && tema.Orden is { } orden && tema.Propuesta is { } prop && !YaTiene(orden))
            return Proponer(r with { Texto = r.Texto + "\n\n" + prop }, () => _asistente.Ejecutar(Comandos.Interpretar(orden)), sug);

        return r with { Sugerencias = [.. sug, "¿Cómo voy?"] };
    }

    /// <summary>
    /// Si ya tiene lo que crearía la orden del tema: el hábito, el aviso pendiente o el foco en marcha.
    /// </summary>
    private bool YaTiene(string orden)
    {
        var c = Comandos.Interpretar(orden);
        return c.Tipo switch
        {
            Tipo.Habito => D.Habitos.Any(h => Comandos.Normalizar(h.Texto) == Comandos.Normalizar(c.Texto)),
            Tipo.Recordar => D.Recordatorios.Any(r => Comandos.Normalizar(r.Texto) == Comandos.Normalizar(c.Texto)),
            Tipo.Concentracion => _asistente.FinConcentracion is not null,
            _ => false,
        };
    }

    // ------------------------------------------------ consejo local

    private static readonly string[] Inicio = ["¿Cómo voy?", "¿Qué hago ahora?", "Dame un consejo", "¿Qué puedes hacer?"];
    private static readonly string[] Chistes =
    [
        "¿Qué le dice un hábito a otro? «Nos vemos mañana. Y pasado. Y al otro…»",
        "Mi racha más larga es la de parpadear. Voy invicto.",
        "Iba a procrastinar hoy, pero mejor lo dejo para mañana.",
        "¿Por qué el pomodoro fue al psicólogo? Porque no lograba concentrarse más de 25 minutos.",
        "Yo no duermo: hago mantenimiento de ojos.",
    ];

    /// <summary>
    /// Un consejo según cómo vas: tras una racha rota, volver a empezar; sin hábitos, cómo empezar;
    /// si no, cómo mantenerse. Primero los temas que aún no ha contado.
    /// </summary>
    private Respuesta Consejo()
    {
        var hoy = DateOnly.FromDateTime(_asistente.Ahora);
        // The bag depends on state. A habit with history but a streak of 0 takes priority, then
        // having no habits at all, then the general list.
        string[] bolsa = D.Habitos.Any(h => h.Dias.Count > 0 && h.Racha(hoy) == 0) ? ["recaida", "dos-minutos", "motivacion"]
                       : D.Habitos.Count == 0 ? ["empezar", "dos-minutos", "apilar", "intencion"]   // aún sin hábitos: el empezar y el aprender, no mantenerse
                       : ["apilar", "entorno", "identidad", "constancia", "recompensa", "intencion", "pomodoro", "dormir", "distracciones", "planificar", "pausas", "seguimiento"];

        // _turno holds every topic ever explained, including ones reached by direct questions.
        // Once the whole bag has been told, the pick is random over all of it.
        var nuevos = bolsa.Where(id => !_turno.ContainsKey(id)).ToList();       // primero, los que aún no ha contado
        var siguiente = nuevos.Count > 0 ? nuevos[_azar.Next(nuevos.Count)] : bolsa[_azar.Next(bolsa.Length)];

        return Explicar(TemaDe(siguiente), true);
    }

    // ------------------------------------------------ entender lo que escribes

    private static readonly string[] Iniciales =
        ["beber agua", "leer 2 páginas", "caminar 10 minutos", "meditar 2 minutos",
         "planear mañana", "anotar 3 cosas buenas", "acostarme a mi hora", "estirar 5 minutos"];

    /// <summary>
    /// The index is built once per process, from Conocimiento.Temas, and shared by every Cerebro.
    /// </summary>
    private static readonly Indice Idx = new();

    /// <summary>
    /// Buscador de temas. Cada clave de lo que escribes suma el peso de las claves del tema que
    /// coinciden: más cuanto más rara es la clave, el doble si lleva «!». Si no coincide exacta,
    /// suma por parecido ("concentraciónnn"), que cuenta menos. Las frases de dos palabras del
    /// tema (con «_») pesan mucho más. Si no llega al umbral, no adivina.
    /// </summary>
    private sealed class Indice
    {
        /// <summary>Por debajo de esto no se da por entendido de verdad: pregunta, en vez de equivocarse.</summary>
        private const double Umbral = 2.5;

        /// <summary>Lo que pesa una frase de dos palabras que coincide.</summary>
        private const double PesoFrase = 5;

        private readonly Dictionary<string, List<(int Tema, double Peso)>> _palabras = [];
        private readonly Dictionary<string, List<(int Tema, double Peso)>> _frases = [];

        public Indice()
        {
            var temas = Conocimiento.Temas;

            // Primero cada tema por separado: sus claves, y en cuántos temas aparece cada una.
            var de = new List<(string Clave, bool Fuerte, bool Frase)>[temas.Length];
            var enCuantos = new Dictionary<string, int>();

            for (var i = 0; i < temas.Length; i++)
            {
                de[i] = [];
                foreach (var palabra in temas[i].Claves.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    // RemoveEmptyEntries guarantees that palabra[0] exists.
                    var fuerte = palabra[0] == '!';
                    var crudo = fuerte ? palabra[1..] : palabra;
                    var frase = crudo.Contains('_');
                    // Each part of a phrase is turned into a key separately and rejoined with "_",
                    // so it matches the pairs that Entrada builds.
                    var clave = frase ? string.Join('_', crudo.Split('_').Select(Lengua.Clave)) : Lengua.Clave(crudo);

                    // A key repeated inside one topic is kept once, so enCuantos counts topics,
                    // not occurrences.
                    if (de[i].Any(x => x.Clave == clave)) continue;
                    de[i].Add((clave, fuerte, frase));
                    // Phrases are not counted, because their weight is fixed and does not depend
                    // on rarity.
                    if (!frase) enCuantos[clave] = enCuantos.GetValueOrDefault(clave) + 1;
                }
            }

            // Y ahora al revés: cada clave dice dentro de qué temas está y cuánto pesa.
            // Las que están en muchos temas pesan poco, y las que solo están en uno mandan casi solas.
            for (var i = 0; i < temas.Length; i++)
                foreach (var (clave, fuerte, esFrase) in de[i])
                {
                    // Weight is ln(1 + topics / topics containing the key). With 40 topics, a key
                    // found in 1 topic weighs ln 41 ≈ 3.71 and clears the 2.5 threshold alone; a
                    // key found in 10 topics weighs ln 5 ≈ 1.61. A "!" doubles either value, and a
                    // matched phrase (5) is always enough on its own.
                    var peso = (esFrase ? PesoFrase : Math.Log(1 + (double)temas.Length / enCuantos[clave]))
                               * (fuerte ? 2 : 1);   // una clave con «!» pesa el doble

                    var lista = esFrase ? _frases : _palabras;
                    if (!lista.TryGetValue(clave, out var lugares)) lista[clave] = lugares = [];
                    lugares.Add((i, peso));
                }
        }

        public Tema? Buscar(Entrada e)
        {
            var puntos = new double[Conocimiento.Temas.Length];
            foreach (var clave in e.Claves)
            {
                // Lo que suma cada tema por esta clave: una sola vez por tema, aunque se parezca a varias.
                var nota = new Dictionary<int, double>();

                // An exact hit skips the fuzzy pass completely. A misspelled key adds, for each
                // topic, only its best similarity-scaled weight.
                if (_palabras.TryGetValue(clave, out var exacta))
                {
                    foreach (var (t, p) in exacta) nota[t] = p;   // la palabra exacta manda
                }
                else foreach (var (palabra, lugares) in _palabras)
                {
                    var parecido = Lengua.Parecido(clave, palabra);
                    if (parecido == 0) continue;
                    foreach (var (t, p) in lugares) nota[t] = Math.Max(nota.GetValueOrDefault(t), p * parecido);
                }
                foreach (var (t, p) in nota) puntos[t] += p;
            }

            // Pares is a set, so a pair produced from both the full word list and the key list
            // counts only once.
            foreach (var par in e.Pares)
                if (_frases.TryGetValue(par, out var lugares))
                    foreach (var (t, p) in lugares) puntos[t] += p;

            // On a tie the lower index wins. If every topic scores 0, index 0 stays and fails the
            // threshold.
            var mejor = 0;
            for (var i = 1; i < puntos.Length; i++)
                if (puntos[i] > puntos[mejor]) mejor = i;

            return puntos[mejor] >= Umbral ? Conocimiento.Temas[mejor] : null;
        }
    }

    /// <summary>
    /// Entrada normalizada y dueña de sus trozos originales, para poder quitar del texto
    /// las frases que disparan una acción: «me llamo Ana» → «Ana», «recordar mañana» → «mañana».
    /// </summary>
    internal sealed class Entrada
    {
        private static readonly HashSet<string> Si = ["si", "sip", "claro", "dale", "ok", "okay", "okey", "vale", "va", "hazlo", "venga",
            "obvio", "bueno", "perfecto", "simon", "yes", "porfa", "adelante", "creala", "crealo", "anotalo"];
        private static readonly HashSet<string> No = ["no", "nop", "nel", "nah", "despues", "luego",
            "cancelar", "cancela", "dejalo", "olvidalo", "paso"];
        private static readonly HashSet<string> Preguntas = ["que", "como", "cuando", "cuanto", "cuantos", "cuanta", "cuantas", "cual", "cuales", "donde",
            "quien", "puedo", "puedes", "debo", "deberia", "sabes", "es", "hay", "sirve", "conviene", "tienes", "eres"];

        private readonly List<string> _trozos, _trozosNorm;

        public Entrada(string texto)
        {
            Original = texto.Trim();
            _trozos = [.. Original.Split(' ', StringSplitOptions.RemoveEmptyEntries)];
            // There is one normalized piece per original piece, so indices line up for Empieza and
            // Sin. A piece made only of punctuation normalizes to "".
            _trozosNorm = [.. _trozos.Select(t => string.Concat(Lengua.Palabras(t)))];

            Palabras = Lengua.Palabras(Original);
            // Padding with spaces lets Frase match whole words at the very start and end of the
            // text.
            Texto = " " + string.Join(' ', Palabras) + " ";
            Claves = Lengua.Claves(Original);
            Todas = [.. Palabras.Select(Lengua.Clave)];
            TieneInterrogacion = Original.Contains('?') || Original.Contains('¿');
            // A message counts as a question if it has "?" or "¿", or if it starts with a question
            // word. "debo leer" therefore counts as a question.
            EsPregunta = TieneInterrogacion || (Palabras.Count > 0 && Preguntas.Contains(Palabras[0]));

            // Las parejas de palabras seguidas, para las frases de dos palabras de los temas.
            Pares = [];
            // Pairs are taken from every word and also from the meaningful keys only, so a
            // two-word topic phrase still matches when a filler word sits between them.
            for (var i = 0; i + 1 < Todas.Count; i++) Pares.Add(Todas[i] + "_" + Todas[i + 1]);
            for (var i = 0; i + 1 < Claves.Count; i++) Pares.Add(Claves[i] + "_" + Claves[i + 1]);
        }

        public string Original { get; }
        public List<string> Palabras { get; }
        public string Texto { get; }
        /// <summary>Solo las palabras que significan algo, en forma de clave.</summary>
        public List<string> Claves { get; }
        /// <summary>Todas las palabras en forma de clave, signifiquen algo o no.</summary>
        public List<string> Todas { get; }
        public HashSet<string> Pares { get; }

        public bool TieneInterrogacion { get; }
        public bool EsPregunta { get; }
        /// <summary>
        /// Yes and no are recognised only in messages of 1 to 4 words, decided by the first word or
        /// by a few fixed phrases.
        /// </summary>
        public bool EsSi => Palabras.Count is > 0 and <= 4 &&
                            (Si.Contains(Palabras[0]) || Texto.Contains(" por supuesto ") || Texto.Contains(" de una "));
        public bool EsNo => Palabras.Count is > 0 and <= 4 &&
                            (No.Contains(Palabras[0]) || Texto.Contains(" mejor no ") || Texto.Contains(" ahora no "));

        /// <summary>Lo que se escribe entero es una de estas palabras, y nada más.</summary>
        public bool Solo(params string[] palabras) => Palabras.Count == 1 && palabras.Contains(Palabras[0]);

        /// <summary>Aparece esta frase completa en medio de lo que se escribe.</summary>
        public bool Frase(params string[] frases) => frases.Any(f => Texto.Contains(" " + f + " "));

        /// <summary>Contiene este trozo (para detectar temas sensibles sin exigir palabras exactas).</summary>
        public bool Contiene(params string[] fragmentos) => fragmentos.Any(Texto.Contains);

        /// <summary>Dice estas palabras, o parecidas.</summary>
        public bool Con(params string[] palabras)
        {
            foreach (var buscada in palabras)
            {
                var clave = Lengua.Clave(buscada);
                foreach (var dicha in Todas)
                    if (Lengua.Parecido(dicha, clave) > 0) return true;
            }
            return false;
        }

        /// <summary>Empieza por esta frase; y, si es así, lo que escribiste tal cual, sin esa frase.</summary>
        public bool Empieza(string frase, out string resto)
        {
            resto = "";
            // Phrases are compared token by token against the normalized pieces, so they must be
            // written already normalized (no accents, lower case).
            var cuantas = frase.Split(' ').Length;
            if (_trozosNorm.Count < cuantas) return false;
            for (var i = 0; i < cuantas; i++)
                if (_trozosNorm[i] != frase.Split(' ')[i]) return false;

            // The rest is the original text with its accents and case, trimmed of punctuation at
            // both ends.
            resto = Limpiar(_trozos.Skip(cuantas));
            return true;
        }

        /// <summary>El texto tal cual se escribió, sin la primera aparición de cada frase dada.</summary>
        public string Sin(params string[] frases)
        {
            var trozos = new List<string>(_trozos);
            var norm = new List<string>(_trozosNorm);
            foreach (var frase in frases)
            {
                var w = frase.Split(' ');
                // Only contiguous tokens match. The first occurrence is removed and the loop then
                // stops for that phrase.
                for (var i = 0; i + w.Length <= norm.Count; i++)
                {
                    if (!w.Select((p, k) => norm[i + k] == p).All(x => x)) continue;
                    trozos.RemoveRange(i, w.Length);
                    norm.RemoveRange(i, w.Length);
                    break;
                }
            }
            return Limpiar(trozos);
        }

        private static string Limpiar(IEnumerable<string> trozos) =>
            string.Join(' ', trozos).Trim(' ', '.', ',', ';', ':', '!', '¡', '?', '¿', '"', '«', '»');
    }
}
