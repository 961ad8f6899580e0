/*
 * Tests the daily-life features: birthday, the silence switch for chatter, ask-me questions with
 * expiry, the diary, opening counts, the evening summary, and reading afternoon or already-past
 * times. MascotaTests checks that taps never repeat, that self-started acts stay silent when
 * chatter and questions are off, and that waking from a nap looks surprised.
 */
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class VidaTests
{
    [Fact]
    public void El_cumpleaños_se_apunta_y_se_felicita_ese_dia()
    {
        var b = new Banco();
        b.Di("mi cumpleaños es el 5 de marzo");
        Assert.Equal((5, 3), (b.Datos.CumpleDia, b.Datos.CumpleMes));

        var dia = Vida.AlAbrir(b.Datos, new DateTime(2027, 3, 5, 9, 0, 0), new Random(1));
        // Opening on the saved day and month, even in a later year, yields a reply about the
        // birthday.
        Assert.Contains(dia, r => r.Texto.Contains("umple"));
    }

    [Fact]
    public void Silencio_apaga_la_charla_y_habla_la_vuelve_a_encender()
    {
        var b = new Banco();
        b.Di("silencio");
        Assert.False(b.Datos.Charla);
        Assert.Null(Frases.Siguiente(b.Datos, b.Ahora, new Random(1)));
        b.Di("habla");
        Assert.True(b.Datos.Charla);
        Assert.NotNull(Frases.Siguiente(b.Datos, b.Ahora, new Random(1)));
    }

    [Fact]
    public void Preguntame_hace_una_pregunta_y_guarda_la_respuesta()
    {
        var b = new Banco();
        // Every question key except "bebida" is already answered, so the next question must be the
        // drink one.
        foreach (var (clave, _) in Vida.Preguntas.Where(p => p.Clave != "bebida")) b.Datos.Gustos[clave] = "x";
        var pregunta = b.Di("pregúntame");
        Assert.True(pregunta.PideRespuesta);
        Assert.Equal("¿Eres más de café, de té o de agua?", Vida.PreguntaActual(b.Datos, b.Ahora));

        // Any text sent while a question is pending is stored verbatim as the answer, and the
        // pending key is cleared.
        b.Di("Té verde");
        Assert.Equal("Té verde", b.Datos.Gustos["bebida"]);
        Assert.Null(b.Datos.PreguntaPendiente);
    }

    [Fact]
    public void Una_pregunta_sin_contestar_caduca_a_los_diez_minutos()
    {
        var b = new Banco();
        b.Di("pregúntame");
        var clave = b.Datos.PreguntaPendiente;
        b.Ahora += TimeSpan.FromMinutes(11);
        // After 11 minutes the pending question has expired: the answer is not taken, and its key
        // is recorded as ignored.
        Assert.Null(Vida.Responder(b.Datos, "me gusta", b.Ahora, new Random(1)));
        Assert.Equal(clave, b.Datos.IgnoradaClave);
    }

    [Fact]
    public void El_diario_guarda_el_dia_y_se_puede_ver()
    {
        var b = new Banco();
        Assert.Equal("Guardado en tu diario de hoy", b.Di("diario hoy fue un buen día").Texto);
        Assert.Equal("Tu diario:\n• 10 de marzo: hoy fue un buen día", b.Di("diario").Texto);
        Assert.Equal(b.Hoy, b.Datos.UltimoDiario);
    }

    [Fact]
    public void Al_abrir_cuenta_los_dias_de_uso_una_vez_al_dia()
    {
        var d = new Datos();
        var azar = new Random(1);
        var martes = new DateTime(2026, 3, 10, 9, 0, 0);
        Vida.AlAbrir(d, martes, azar);
        // A second opening on the same day returns nothing and does not add a day. The next day
        // counts again, leaving two entries in Inicios after three openings over two days.
        Assert.Empty(Vida.AlAbrir(d, martes.AddHours(3), azar));
        Assert.Equal(1, d.DiasDeUso);
        Vida.AlAbrir(d, martes.AddDays(1), azar);
        Assert.Equal(2, d.DiasDeUso);
        Assert.Equal(2, d.Inicios.Count);
    }

    [Fact]
    public void El_resumen_de_la_noche_sale_una_vez()
    {
        var b = new Banco(new DateTime(2026, 3, 10, 21, 30, 0));
        b.Di("hábito leer");
        var r = Vida.Momento(b.Datos, b.Ahora, new Random(1));
        // At 21:30 the summary comes once and silently. A second call gives something else or
        // nothing.
        Assert.StartsWith("Resumen de hoy: 0 de 1 hábito y ninguna tarea pendiente.", r!.Texto);
        Assert.True(r.Silencioso);
        Assert.DoesNotContain("Resumen", Vida.Momento(b.Datos, b.Ahora, new Random(1))?.Texto ?? "");
    }

    [Fact]
    public void Agendar_entiende_la_tarde_y_las_horas_pasadas()
    {
        var b = new Banco(new DateTime(2026, 3, 10, 16, 0, 0));
        // At 16:00, "3 de la tarde" means 15:00, which has already passed, so the reminder moves
        // to the next day. A time already past given with "hoy" is questioned instead and is not
        // saved.
        b.Di("recordar llamar a mamá a las 3 de la tarde");
        Assert.Equal(new DateTime(2026, 3, 11, 15, 0, 0), b.Datos.Recordatorios[0].Cuando);
        Assert.Equal("Esa hora ya pasó hoy. ¿Lo dejamos para mañana?", b.Di("recordar pan hoy a las 9").Texto);
        Assert.Single(b.Datos.Recordatorios);
    }
}

public class MascotaTests
{
    [Fact]
    public void El_toque_no_repite_el_anterior_y_los_actos_solos_son_silenciosos()
    {
        var d = new Datos();
        d.Habitos.Add(new Habito { Texto = "leer" });
        var azar = new Random(5);
        var ahora = new DateTime(2026, 3, 10, 12, 30, 0);
        // Each tap receives the previous text and must produce a different one.
        var antes = Entrenador.Toque(d, ahora, azar).Texto;
        for (var i = 0; i < 20; i++)
        {
            var toque = Entrenador.Toque(d, ahora, azar, antes).Texto;
            Assert.NotEqual(antes, toque);
            antes = toque;
        }

        d.Charla = false;
        d.Preguntas = false;
        // With chatter and questions off, some of the 30 spontaneous calls still return acts, and
        // all of them are silent.
        var actos = Enumerable.Range(0, 30).Select(_ => Entrenador.Espontaneo(d, ahora, azar)).OfType<Respuesta>().ToList();
        Assert.NotEmpty(actos);
        Assert.All(actos, a => Assert.True(a.Silencioso));

        // Waking after 30 minutes shows surprise.
        Assert.Equal(Animo.Sorpresa, Entrenador.AlDespertar(ahora, TimeSpan.FromMinutes(30), azar).Animo);
    }
}
