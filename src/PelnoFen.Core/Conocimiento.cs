/*
 * Holds a fixed, read-only catalogue of Spanish advice topics about habits, for a chat with a pet
 * character. Each entry pairs an identifier with a display title, a space-separated keyword
 * string, one to three tips, and an optional offer question with a matching command text. The
 * `General` constant holds the identifier of the fallback topic, and its value "empezar" matches
 * the first entry in `Temas`. The entries are grouped by the section comments: habit fundamentals,
 * concrete habits, productivity and tasks, then emotional wellbeing and tracking. `MensajeIa` is a
 * separate record that carries one chat message, flagged as coming from the user or from the pet.
 */
namespace PelnoFen.Core;

/// <summary>
/// Sabiduría de primera mano sobre formar hábitos: cómo funcionan, qué los traba y qué
/// los hace posibles. Cada tema trae palabras clave, consejos y, a veces, una acción sugerida.
/// </summary>
public static class Conocimiento
{
    /// <summary>Tema de respaldo: el consejo básico para empezar cualquier hábito.</summary>
    public const string General = "empezar";

    /// <summary>
    /// There are 51 entries, and each identifier is unique, lowercase and hyphenated. Keywords are
    /// written without accents, for example "sueno" and "companero". Underscores join multi-word
    /// phrases, and some tokens start with "!". The same bare keyword can appear in more than one
    /// entry, such as "rutina" in both "manana" and "noche", so a keyword on its own is not tied to
    /// one topic. In every entry the last two arguments are either both null or both set. For
    /// example, "pomodoro" pairs the question "¿Arranco 25 minutos de foco?" with the command
    /// "concentración 25".
    /// </summary>
    public static readonly Tema[] Temas =
    [
        // === El núcleo: por qué y cómo funcionan los hábitos ===
        new("empezar", "Empezar un hábito",
            "empezar comenzar crear formar iniciar construir adquirir nuevo arrancar primer_paso",
            [
                "Empieza tan pequeño que dé risa: una página, un vaso de agua, dos minutos. Lo difícil no es hacerlo mucho, es hacerlo cada día. Cuando ya te salga solo, lo agrandas.",
                "Tres decisiones antes de empezar: qué harás exactamente, a qué hora y dónde. «Leeré dos páginas después de cenar, en el sofá» funciona mucho mejor que «voy a leer más».",
                "Elige un solo hábito y pégalo a algo que ya haces todos los días: después del café, al llegar a casa, al lavarte los dientes. Esa rutina vieja te sirve de recordatorio.",
            ],
            null, null),

        new("dos-minutos", "Regla de los 2 minutos",
            "!regla_dos !dos_minutos !2_minutos !regla_2 pequeno mini minimo diminuto version_corta version_minima reducir facil",
            [
                "Regla de los 2 minutos: cualquier hábito nuevo debe poder hacerse en menos de dos minutos. «Correr» empieza siendo «ponerme los tenis». Primero se instala la costumbre de aparecer; lo demás viene después.",
                "Los días malos haz la versión mínima: una flexión, una línea, un minuto. Cuenta igual para la racha y te mantiene siendo «alguien que no falla».",
            ],
            null, null),

        new("apilar", "Apilar hábitos",
            "!apilar !anclar ancla encadenar pegar unir juntar stacking pila habito_existente",
            [
                "Apila el hábito nuevo sobre uno que ya tienes: «Después de [lo que ya hago], haré [lo nuevo]». Ejemplo: «Después de servirme el café, escribo mis 3 tareas del día».",
                "Tu día ya tiene anclas fijas: despertar, desayunar, llegar del trabajo, cepillarte. Escoge una y cuélgale el hábito nuevo justo detrás; así no dependes de acordarte.",
            ],
            null, null),

        new("intencion", "Decidir cuándo y dónde",
            "!intencion implementacion !hora_fija !hora_lugar mejor_hora que_hora cuando_hacer horario lugar concreto especifico",
            [
                "Ponle hora y lugar: «Haré X a las H en L». La gente que escribe ese plan cumple bastante más que la que solo «tiene ganas», porque ya no tiene que decidir en el momento.",
                "La mejor hora es la que puedes repetir casi todos los días. Suele ganar la mañana porque hay menos imprevistos, pero manda tu rutina real, no la ideal.",
            ],
            null, null),

        new("cuanto-tarda", "Cuánto tarda un hábito",
            "!tarda !demora !21 !66 !cuanto_tarda !tiempo_toma !cuanto_toma !tiempo_tarda !tiempo_lleva !cuantos_dias !tiempo_necesita automatico lally mito",
            [
                "Lo de los 21 días es un mito. En el estudio más citado (Lally, University College London, 2009) el promedio fue de 66 días, con un rango enorme: de 18 a 254 según la persona y el hábito.",
                "Depende del hábito: beber un vaso de agua se automatiza en semanas; hacer ejercicio puede llevar meses. Buena noticia del mismo estudio: fallar un día suelto no arruina el proceso.",
            ],
            null, null),

        new("bucle", "Cómo funciona un hábito",
            "!bucle !senal rutina_recompensa ciclo cerebro leyes cuatro_leyes funciona definicion ciencia significa",
            [
                "Un hábito es un bucle: señal (algo lo dispara), rutina (lo que haces) y recompensa (lo que obtienes). Para crear uno, haz la señal obvia; para romper uno, encuentra su señal y cámbiale la rutina.",
                "Cuatro palancas para instalar un hábito: que sea obvio (a la vista), atractivo (únelo a algo que te guste), fácil (versión de 2 minutos) y satisfactorio (marca la racha en cuanto lo hagas).",
            ],
            null, null),

        new("entorno", "Preparar el entorno",
            "!entorno !ambiente espacio friccion preparar dejar_listo visible esconder alcance",
            [
                "El entorno gana a la fuerza de voluntad. Deja a la vista lo que quieres hacer (libro en la almohada, botella en el escritorio) y pon pasos de más a lo que quieres evitar (celular en otro cuarto).",
                "Prepáralo la noche anterior: la ropa de entrenar lista, el cuaderno abierto, la app cerrada. Cada paso que quitas hoy es una excusa menos mañana.",
            ],
            null, null),

        new("identidad", "Hábitos e identidad",
            "!identidad tipo_persona convertirme soy_alguien mentalidad creencia",
            [
                "No pienses «quiero leer», piensa «soy lector». Cada vez que cumples, aunque sea la versión mínima, es un voto a favor de esa persona. No hace falta unanimidad, solo mayoría.",
                "Pregúntate: ¿qué haría alguien sano, ordenado o constante en esta situación? Y haz esa pequeña cosa. La identidad se construye con pruebas, no con propósitos.",
            ],
            null, null),

        new("recaida", "Si fallas un día",
            "!falle !fallar !recaida recai perdi_racha perder_racha rompi_racha romper_racha perdi rompi retomar retomo volver_empezar salte saltar culpa abandone fracaso fracase",
            [
                "Fallar un día es un accidente; fallar dos seguidos es el comienzo de otro hábito. La regla es simple: nunca dos veces. Hoy haz aunque sea la versión de 2 minutos.",
                "No conviertas un tropiezo en una caída. El estudio de Lally encontró que saltarse un día no afecta al resultado final. Lo que cuenta es volver rápido, no la racha perfecta.",
                "Mira por qué falló: ¿era muy grande, no tenía hora o se te olvidó? Ajusta eso (más pequeño, hora fija, recordatorio) en vez de exigirte más ganas.",
            ],
            null, null),

        new("motivacion", "Motivación",
            "!motivacion !motivado !motivarme !desmotivado fuerza_voluntad voluntad flojera pereza no_ganas sin_ganas tengo_ganas ganas_de inspiracion",
            [
                "La motivación suele llegar después de empezar, no antes. Negocia contigo solo los primeros dos minutos; casi siempre sigues, y si no, igual cumpliste.",
                "No dependas de las ganas: van y vienen. Baja la barrera (más pequeño, más fácil, ya preparado) hasta que puedas hacerlo incluso en un día malo.",
                "Recuerda para qué lo haces y míralo en pequeño: no «ponerme en forma», sino «hoy camino 10 minutos». El progreso visible, como una racha, es el mejor combustible.",
            ],
            null, null),

        new("malos", "Dejar un mal hábito",
            "!mal_habito !malos_habitos !vicio dejar_habito quitar_habito romper_habito eliminar_habito adiccion tentacion dejar_de morderme unas mala_costumbre",
            [
                "Un mal hábito no se borra, se sustituye. Busca qué lo dispara (hora, lugar, emoción, persona) y ten lista otra rutina que te dé algo parecido: si picas por aburrimiento, levántate y camina.",
                "Hazlo invisible y difícil: fuera de la vista, lejos de la mano, con pasos de más. No tener galletas en casa funciona mejor que resistirse a ellas veinte veces al día.",
                "Anota durante unos días cuándo aparece el impulso. Casi siempre se repite la misma señal; cuando la conoces, puedes adelantarte en vez de pelear a última hora.",
            ],
            null, null),

        new("constancia", "Ser constante",
            "!constancia !constante !disciplina !disciplinado consistencia consistente regular mantener sostener persistir perseverar siempre_dejo siempre_abandono",
            [
                "Regularidad antes que intensidad: diez minutos todos los días ganan a dos horas un domingo. Elige un tamaño que puedas sostener incluso cansado.",
                "No rompas la cadena: marca cada día cumplido y deja que la racha tire de ti. Y si se rompe, la regla es no fallar dos veces.",
                "La disciplina se nota menos cuando decides menos: misma hora, mismo lugar, todo preparado. Lo que no tienes que pensar, lo haces.",
            ],
            null, null),

        new("recompensa", "Celebrar y recompensar",
            "!recompensa !premio !celebrar premiarme gratificacion satisfaccion",
            [
                "El cerebro repite lo que se siente bien de inmediato. Celebra justo al terminar: un «¡bien!», marcar el círculo, una canción. Parece tonto y funciona.",
                "Une lo que debes con lo que te gusta: ese pódcast solo mientras caminas, ese café solo mientras planificas. Así el hábito trae su premio incorporado.",
            ],
            null, null),

        new("cuantos", "Cuántos hábitos a la vez",
            "!cuantos_habitos varios_habitos muchos_habitos demasiados la_vez simultaneos cantidad limite",
            [
                "Uno a la vez, como mucho dos o tres muy pequeños. Cada hábito nuevo consume atención hasta que se automatiza; cuando el primero ya salga solo, suma el siguiente.",
                "Si tienes muchos y cumples pocos, recorta. Quédate con el que más cambia tu día y haz que ese sea imposible de fallar.",
            ],
            null, null),

        new("olvido", "Cuando se te olvida",
            "!olvidar !olvide olvidarme se_olvida no_acuerdo acordarme despiste despistado memoria",
            [
                "Si se te olvida, falta una señal. Deja algo físico en tu camino (la botella junto al teclado, las vitaminas junto al cepillo) o átalo a una rutina que nunca fallas.",
                "Puedo avisarte yo. Escribe por ejemplo «recordar estirar en 45 min» y te lo digo cuando toque.",
            ],
            null, null),

        new("sin-tiempo", "No tengo tiempo",
            "!no_tiempo !tengo_tiempo !falta_tiempo !sin_tiempo hay_tiempo alcanza_tiempo ocupado ocupada apurado",
            [
                "Casi nunca falta tiempo, falta tamaño adecuado. Haz una versión que quepa en dos minutos y hazla pegada a algo que ya haces. Un hábito pequeño hecho gana a uno perfecto pendiente.",
                "Busca tiempos muertos que ya existen: mientras hierve el agua, en la fila, antes de abrir el correo. No hay que crear un hueco nuevo, solo usar uno.",
            ],
            null, null),

        new("perfeccionismo", "Todo o nada",
            "!perfeccionismo !perfeccionista perfecto todo_nada suficiente exigente exigirme",
            [
                "Cuidado con el todo o nada: «como no puedo hacer la hora completa, no hago nada». Diez minutos mal hechos mantienen el hábito vivo; cero minutos lo matan.",
                "Hecho es mejor que perfecto. Define tu mínimo aceptable para los días malos y dalo por bueno.",
            ],
            null, null),

        // === Hábitos concretos ===
        new("agua", "Beber agua",
            "!agua !hidratar hidratacion hidratarme sed vasos litros botella tomar_agua beber_agua",
            [
                "No hay un número mágico: depende del calor, tu tamaño y cuánto te mueves. Guíate por la sed y por una orina amarillo claro. Truco: un vaso al despertar y la botella siempre a la vista.",
                "Ata el agua a momentos fijos: al levantarte, con cada comida y al sentarte a trabajar. Tener el vaso lleno delante hace casi todo el trabajo.",
            ],
            "¿Te creo el hábito «beber agua»?", "hábito beber agua"),

        new("dormir", "Dormir mejor",
            "!dormir !sueno !insomnio descansar_mejor acostar acostarme desvelo desvelar cama trasnochar horas_dormir",
            [
                "Lo que más ordena el sueño es levantarte a la misma hora todos los días, también los fines de semana. Un adulto suele necesitar entre 7 y 9 horas.",
                "Una hora antes de dormir baja las luces y suelta las pantallas; cuarto oscuro, fresco y en silencio. Y la cafeína, mejor solo hasta primera hora de la tarde: dura muchas horas en el cuerpo.",
                "Si no te duermes en unos 20 minutos, levántate y haz algo tranquilo con poca luz hasta que vuelva el sueño. La cama conviene asociarla a dormir, no a dar vueltas. Si el insomnio dura semanas, consúltalo con un médico.",
            ],
            "¿Te creo el hábito «acostarme a mi hora»?", "hábito acostarme a mi hora"),

        new("madrugar", "Levantarse temprano",
            "!madrugar !temprano levantarme_temprano despertar despertarme despertador alarma levantarme",
            [
                "Adelanta la hora poco a poco: 15 minutos cada tres o cuatro días. Y recuerda que madrugar se decide la noche anterior: sin acostarte antes, solo estás durmiendo menos.",
                "Deja la alarma lejos de la cama y busca luz fuerte nada más levantarte: abre la cortina o sal un momento. La luz de la mañana es lo que mejor ajusta tu reloj interno.",
            ],
            null, null),

        new("ejercicio", "Hacer ejercicio",
            "!ejercicio !entrenar !gimnasio !gym !deporte entrenamiento correr pesas fuerza cardio moverme actividad_fisica flexiones sentadillas",
            [
                "La referencia de la OMS para adultos: 150 a 300 minutos semanales de actividad moderada, más ejercicios de fuerza dos días. Pero para empezar, 10 minutos al día valen oro.",
                "Empieza por lo que harías incluso sin ganas: una caminata de 10 minutos o cinco sentadillas. Deja la ropa lista la noche anterior y pon hora fija.",
                "Elige algo que no odies. El mejor ejercicio es el que repites; ya habrá tiempo de optimizar cuando la costumbre exista.",
            ],
            "¿Te creo el hábito «moverme 10 minutos»?", "hábito moverme 10 minutos"),

        new("caminar", "Caminar más",
            "!caminar !caminata !pasos andar paseo pasear sedentario sedentarismo",
            [
                "No hace falta llegar a 10 000 pasos: ese número nació de una campaña publicitaria. Los estudios ven beneficios claros mucho antes; lo importante es moverte más que ayer.",
                "Mete caminatas donde ya hay huecos: llamadas de pie, una vuelta después de comer, bajarte una parada antes. Diez minutos tras la comida también ayudan a la digestión.",
            ],
            "¿Te creo el hábito «caminar 10 minutos»?", "hábito caminar 10 minutos"),

        new("pausas", "Pausas y postura",
            "!pausas !postura !estirar pausa_activa sentado espalda estiramiento cuello silla",
            [
                "Levántate al menos una vez cada 30 a 60 minutos: camina, estira cuello y hombros, mira lejos. Mejor muchas pausas cortas que una larga.",
                "La mejor postura es la siguiente: cambia a menudo. Pantalla a la altura de los ojos, pies apoyados y hombros sueltos, pero sobre todo muévete.",
            ],
            "¿Te aviso en 45 minutos para estirar?", "recordar levantarte y estirar en 45 min"),

        new("vista", "Descansar la vista",
            "!vista !ojos cansancio_visual 20_20 mirar_lejos parpadear monitor",
            [
                "Regla 20-20-20: cada 20 minutos mira algo a unos 6 metros durante 20 segundos. Y parpadea a propósito: frente a la pantalla parpadeamos mucho menos.",
            ],
            "¿Te aviso en 20 minutos para descansar la vista?", "recordar descansar la vista en 20 min"),

        new("meditar", "Meditar",
            "!meditar !meditacion !mindfulness atencion_plena calma mente presente",
            [
                "Empieza con dos minutos: siéntate, cierra los ojos y sigue el aire entrando y saliendo. Cuando la mente se vaya (se irá), vuelve sin regañarte. Ese volver es el ejercicio.",
                "No se trata de dejar la mente en blanco, sino de notar que te distrajiste y regresar. Hazlo siempre tras la misma rutina, por ejemplo después del café.",
            ],
            "¿Te creo el hábito «meditar 2 minutos»?", "hábito meditar 2 minutos"),

        new("leer", "Leer más",
            "!leer !libro pagina paginas lector novela",
            [
                "Dos páginas al día. Suena a nada, pero instala la costumbre, y casi siempre lees más. Deja el libro donde sueles dejar el celular.",
                "Lee lo que te apetece, no lo que «deberías». Y permítete abandonar libros: obligarte a terminar uno aburrido es la forma más rápida de dejar de leer.",
            ],
            "¿Te creo el hábito «leer 2 páginas»?", "hábito leer 2 páginas"),

        new("comer", "Comer mejor",
            "!comer !alimentacion !dieta !nutricion comida alimentarme sano saludable verduras frutas cocinar desayuno cena peso adelgazar",
            [
                "Añade antes de quitar: una fruta en el desayuno, verduras en medio plato. Es más fácil sumar algo bueno que prohibirte algo, y lo bueno va desplazando al resto.",
                "Decide con hambre cero: planea o deja medio preparadas las comidas. Lo que comes cansado y con hambre lo decide lo que hay a mano.",
                "Para cambios grandes de peso o si tienes una condición de salud, lo mejor es un plan con un nutricionista; yo te ayudo con la constancia.",
            ],
            null, null),

        new("azucar", "Azúcar y antojos",
            "!azucar !dulces !antojo dulce chatarra golosinas refresco gaseosa picar snack galletas",
            [
                "La estrategia que mejor funciona es no tenerlo en casa. Si hay que salir a comprarlo, la mayoría de los antojos se pasan antes.",
                "Muchos antojos son aburrimiento, sed o cansancio disfrazados. Prueba un vaso de agua y cinco minutos haciendo otra cosa; si sigue ahí, cómelo con calma y sin culpa.",
            ],
            null, null),

        new("cafeina", "Café y cafeína",
            "!cafe !cafeina energizante tazas estimulante",
            [
                "La cafeína tarda horas en irse: la mitad sigue en tu cuerpo unas 5 o 6 horas después. Si te cuesta dormir, déjala para la mañana y primera hora de la tarde.",
            ],
            null, null),

        new("fumar", "Dejar de fumar o beber",
            "!fumar !cigarro !cigarrillo !tabaco !alcohol vapear vaper trago cerveza licor",
            [
                "Dejarlo con ayuda profesional multiplica las probabilidades de lograrlo; un médico puede ofrecerte tratamiento y seguimiento. Mientras tanto, anota qué momentos lo disparan y prepara un sustituto para cada uno.",
                "Las ganas vienen en olas de pocos minutos. Cuando llegue una: agua, caminar, respirar hondo diez veces. Cada ola que pasas sin ceder debilita la siguiente.",
            ],
            null, null),

        // === Productividad, enfoque y tareas ===
        new("procrastinar", "Dejar de procrastinar",
            "!procrastinar !procrastinacion !postergar !aplazar posponer dejo_todo para_despues para_manana no_empiezo cuesta_empezar ultimo_momento ultima_hora atrasado",
            [
                "No procrastinas por flojera, sino porque la tarea se siente grande o incómoda. Hazla ridículamente pequeña: solo abrir el archivo, solo escribir el título. Empezar es el 80 %.",
                "Pacta dos minutos: «trabajo en esto dos minutos y luego decido». El cerebro odia dejar cosas a medias, así que casi siempre sigues.",
                "Define la primera acción física y concreta: no «hacer el informe», sino «abrir el documento y escribir tres ideas». Lo vago se aplaza; lo concreto se hace.",
            ],
            "¿Arranco 15 minutos de foco para empezar?", "concentración 15"),

        new("pomodoro", "Enfoque y pomodoro",
            "!pomodoro !enfoque !concentracion !concentrar foco atencion trabajo_profundo bloque sesion",
            [
                "Técnica pomodoro: 25 minutos en una sola cosa, 5 de pausa; tras cuatro rondas, una pausa larga. Saber que hay un final cerca hace mucho más fácil empezar.",
                "Antes de arrancar escribe en una línea qué vas a terminar en este bloque. Y ten un papel al lado: si aparece otra idea, la apuntas y sigues.",
                "La concentración se entrena. Si 25 minutos se te hacen largos, empieza con 10 o 15 y sube poco a poco.",
            ],
            "¿Arranco 25 minutos de foco?", "concentración 25"),

        new("distracciones", "Distracciones y celular",
            "!distraccion !distraigo !distraerme !celular !telefono !redes movil sociales notificaciones instagram tiktok youtube whatsapp scroll pantallas",
            [
                "El celular fuera de la vista: en otro cuarto o en un cajón. Tenerlo simplemente encima de la mesa, aunque esté boca abajo, ya te roba atención.",
                "Quita las notificaciones que no sean de personas. Y pon fricción a lo que te atrapa: cierra sesión, saca la app de la pantalla principal, ponle límite de tiempo.",
                "No intentes no distraerte; decide cuándo sí. «Reviso mensajes al terminar este bloque» calma las ganas porque ya tienen su momento.",
            ],
            null, null),

        new("priorizar", "Priorizar",
            "!priorizar !prioridad importante urgente que_primero eisenhower abrumado saturado muchas_cosas",
            [
                "Elige de una a tres cosas que, si las terminas, hacen que el día haya valido la pena. Empieza por la más importante antes de abrir correo o mensajes.",
                "Separa urgente de importante: lo importante y no urgente (salud, aprender, planificar) es justo lo que se queda sin hacer si no le pones hora.",
            ],
            null, null),

        new("planificar", "Planificar el día",
            "!planificar !planear !organizar organizacion plan_dia agenda estructura semana",
            [
                "Planea mañana esta noche: tres cosas, en orden. Así te levantas sabiendo por dónde empezar y no gastas la mejor energía en decidir.",
                "Dale a cada tarea importante un hueco concreto en el día. Lo que no tiene hora compite contra todo lo demás y suele perder.",
            ],
            "¿Te creo el hábito «planear mañana»?", "hábito planear mañana"),

        new("tareas-grandes", "Tareas enormes",
            "!dividir tarea_grande proyecto_grande enorme gigante muy_grande complicado partir pedazos abruma",
            [
                "Divide hasta que el siguiente paso quepa en una sesión corta y sepas exactamente qué hacer. Si al leerlo dudas por dónde empezar, todavía es demasiado grande.",
                "Anota solo el próximo paso visible, no el proyecto entero. Un proyecto no se «hace»; se hacen pasos.",
            ],
            null, null),

        new("multitarea", "Multitarea",
            "!multitarea varias_cosas muchas_pestanas cambiar_tareas mismo_tiempo",
            [
                "La multitarea es saltar de una cosa a otra, y cada salto cuesta: tardas varios minutos en recuperar el hilo. Una cosa a la vez, hasta un punto de corte claro.",
            ],
            null, null),

        new("descansos", "Descansar bien",
            "!descanso !descansar !agotado !burnout agotamiento quemado recuperar relajar",
            [
                "Descansar es parte del trabajo. Tras cada bloque de foco, pausa de verdad: levántate, mira lejos, agua. Revisar el celular no descansa la cabeza.",
                "Si llevas días agotado, mira primero el sueño y las pausas antes de exigirte más. Rinde más quien se recupera mejor.",
            ],
            null, null),

        new("estudiar", "Estudiar mejor",
            "!estudiar !examen !memorizar aprender repasar apuntes clase universidad curso materia",
            [
                "Lo que más fija la memoria es ponerte a prueba: cierra el libro e intenta explicar o escribir lo que recuerdas. Releer y subrayar da sensación de saber, pero deja poco.",
                "Reparte el estudio: varias sesiones cortas en días distintos ganan a una maratón la víspera. Repasa justo cuando empiezas a olvidar.",
                "Estudia en bloques de 25 minutos sin celular y con una meta concreta por bloque.",
            ],
            "¿Arranco 25 minutos de foco para estudiar?", "concentración 25"),

        new("manana", "Rutina de mañana",
            "!rutina_manana !rutina_matutina mananas matutina rutina amanecer empezar_dia",
            [
                "Una buena mañana tiene pocas piezas y siempre en el mismo orden: agua, luz, moverte un poco y decidir tus 3 cosas del día. Retrasa el celular lo que puedas.",
                "No copies rutinas de dos horas. Empieza con una sola pieza de dos minutos y añade otra cuando la primera salga sola.",
            ],
            null, null),

        new("noche", "Rutina de noche",
            "!rutina_noche !rutina_nocturna nocturna antes_dormir cierre_dia terminar_dia desconectar rutina",
            [
                "Cierra el día con tres pasos: dejar listo lo de mañana, pantallas fuera y algo que te baje las revoluciones (leer, estirar, una ducha). Mismo orden cada noche.",
                "Escribe las 3 cosas de mañana antes de acostarte: sacas los pendientes de la cabeza y duermes más tranquilo.",
            ],
            null, null),

        new("orden", "Orden y limpieza",
            "!ordenar !desorden !limpieza orden limpiar desordenado recoger cuarto archivos",
            [
                "Reinicio de 5 minutos: una vez al día, deja tu espacio como te gustaría encontrarlo. Es más fácil mantener que recuperar.",
                "Regla del toque único: lo que puedes guardar en menos de un minuto, guárdalo ahora en vez de dejarlo «un momento».",
            ],
            "¿Ordeno los archivos sueltos de tu escritorio?", "ordenar"),

        // === Bienestar emocional y registro ===
        new("estres", "Estrés y ansiedad",
            "!estres !estresado !ansiedad !ansioso nervios nervioso agobio agobiado preocupacion preocupado tension calmarme tranquilizarme panico",
            [
                "Para bajar revoluciones rápido: respira haciendo la salida de aire más larga que la entrada (4 segundos dentro, 6 fuera) durante un par de minutos. Escribe «respira» y lo hacemos juntos.",
                "Saca lo que te preocupa de la cabeza al papel y marca qué depende de ti. Para eso, define un paso pequeño; lo demás, déjalo anotado.",
                "Moverte, dormir y hablar con alguien ayudan más de lo que parece. Si la ansiedad es frecuente o te desborda, hablar con un profesional de salud mental es lo indicado.",
            ],
            null, null),

        new("gratitud", "Diario y gratitud",
            "!gratitud !journaling !llevar_diario escribir_diario diario agradecer agradecido escribir reflexion reflexionar cuaderno",
            [
                "Tres cosas buenas del día, por pequeñas que sean, antes de dormir. Toma dos minutos y entrena a la atención a buscar lo que sí salió bien.",
                "Un diario no tiene que ser largo: una línea al día basta. Qué hice, cómo me sentí, qué haría distinto.",
            ],
            "¿Te creo el hábito «anotar 3 cosas buenas»?", "hábito anotar 3 cosas buenas"),

        new("aprender", "Practicar algo cada día",
            "!idioma !ingles !practicar instrumento guitarra piano programar dibujar habilidad",
            [
                "Quince minutos diarios ganan a dos horas un sábado. Practica justo en el borde de lo que te cuesta: si todo te sale fácil, estás repasando, no mejorando.",
                "Define qué harás en cada sesión antes de sentarte («10 frases en voz alta», «este compás lento»). La práctica vaga se abandona.",
            ],
            null, null),

        new("dinero", "Ahorrar",
            "!ahorrar !ahorro !dinero gastar gastos presupuesto plata finanzas",
            [
                "El hábito que más ayuda: apartar el ahorro el mismo día que cobras, antes de gastar, y si se puede de forma automática. Lo que no ves, no lo gastas.",
                "Anota tus gastos una semana, sin juzgar. Solo ver adónde se va ya cambia decisiones.",
            ],
            null, null),

        new("seguimiento", "Medir el progreso",
            "!medir !seguimiento registrar registro cadena tracker calendario llevar_cuenta",
            [
                "Marcar cada día cumplido funciona por dos motivos: te recuerda hacerlo y ver la cadena crecer da gusto. Aquí lo llevo yo: dime «hecho» y el nombre del hábito.",
                "Mide el esfuerzo, no solo el resultado: «entrené hoy» depende de ti; «bajé un kilo» no del todo. Las rachas premian lo que sí controlas.",
            ],
            null, null),

        new("companero", "Hacerlo acompañado",
            "!companero acompanado con_alguien amigo grupo compromiso apoyo rendir_cuentas",
            [
                "Contárselo a alguien o hacerlo con otra persona sube mucho la constancia: cuesta más fallarle a un amigo que a uno mismo. Queda a una hora fija con alguien.",
            ],
            null, null),

        new("aburrido", "Cuando el hábito aburre",
            "!aburre me_aburre aburrido aburrimiento monotono rutinario repetitivo variar",
            [
                "Aburrirse es parte del camino: la diferencia la marca quien sigue cuando ya no es novedad. Mantén fijo el hábito y varía los detalles: otra ruta, otro libro, otra música.",
                "Súbele un punto de dificultad. Lo demasiado fácil aburre y lo demasiado difícil frustra; busca el punto en que te cuesta un poco.",
            ],
            null, null),

        new("clave", "Hábitos que arrastran a otros",
            "!habitos_clave mejores_habitos habitos_importantes habitos_recomendados habitos_fundamentales habitos_esenciales habito_importante",
            [
                "Hay hábitos que arrastran a los demás: dormir bien, moverte y planear el día. Quien duerme mejor come mejor, se concentra más y tiene más paciencia. Si dudas, empieza por el sueño.",
            ],
            null, null),

        new("libros", "Libros sobre hábitos",
            "!que_libro !libro_recomiendas !recomienda_libro libros_habitos recomendar_libro autor atomicos clear duhigg fogg",
            [
                "Tres buenos: «Hábitos atómicos» de James Clear (el más práctico), «El poder de los hábitos» de Charles Duhigg (cómo funciona el bucle) y «Hábitos mínimos» de BJ Fogg (empezar diminuto).",
            ],
            null, null),
    ];
}
