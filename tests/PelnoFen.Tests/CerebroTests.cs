/*
 * Drives the conversation engine through Banco's Di and checks each kind of reply: arithmetic,
 * remembered notes, names, explained topics with follow-ups, typo-tolerant topic matching,
 * breathing steps, moods, habit progress, actions handed to the app and the fallback for unknown
 * questions. Several tests rely on state kept between calls, such as the current topic, a pending
 * yes/no offer or a running focus session.
 */
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class CerebroTests
{
    [Fact]
    public void La_calculadora_responde_cuentas()
    {
        // The result uses a decimal comma, both in the input and the output: 250 × 1.21 = 302.5,
        // shown as "= 302,5".
        Assert.Equal("= 302,5", new Banco().Di("cuánto es 250 * 1,21").Texto);
    }

    [Fact]
    public void Recuerda_lo_que_le_enseñan_lo_cuenta_y_lo_olvida()
    {
        var b = new Banco();
        // Only the text after "recuerda que" is stored as the note.
        Assert.Equal("Guardado", b.Di("recuerda que mi jefe se llama Luis").Breve);
        Assert.Equal(["mi jefe se llama Luis"], b.Datos.Notas);
        Assert.Contains("• mi jefe se llama Luis", b.Di("¿qué sabes de mí?").Texto);
        // Forgetting matches the stored note text exactly and removes it, leaving the list empty.
        Assert.Equal("Olvidado: «mi jefe se llama Luis».", b.Di("olvida que mi jefe se llama Luis").Texto);
        Assert.Empty(b.Datos.Notas);
    }

    [Fact]
    public void Aprende_tu_nombre_y_el_suyo()
    {
        var b = new Banco();
        // Only the name is kept, and it is stored with an initial capital.
        b.Di("me llamo ana");
        Assert.Equal("Ana", b.Datos.Nombre);
        Assert.Equal("¡Ahora soy Rayo!", b.Di("te llamas Rayo").Breve);
        Assert.Equal("Rayo", b.Datos.NombreMascota);
        Assert.Contains("Te llamas Ana", b.Di("¿cómo me llamo?").Texto);
    }

    [Fact]
    public void Un_tema_se_explica_y_otro_sigue_con_el_mismo()
    {
        var b = new Banco();
        var r = b.Di("¿cómo empiezo un hábito?");
        Assert.Equal("Empezar un hábito", r.Breve);
        Assert.Equal("empezar", b.A.Cerebro.TemaActual);
        // "otro" reuses TemaActual from the previous reply and gives a different text on the same
        // topic.
        var otro = b.Di("otro");
        Assert.Equal("Empezar un hábito", otro.Breve);
        Assert.NotEqual(r.Texto, otro.Texto);
    }

    [Fact]
    public void Las_sugerencias_que_ofrece_llevan_a_su_tema()
    {
        var b = new Banco();
        foreach (var (sugerencia, tema) in new[] { ("¿Cómo duermo mejor?", "Dormir mejor"), ("¿Cómo retomo un hábito?", "Si fallas un día"),
                                                   ("¿Cuánto tarda un hábito?", "Cuánto tarda un hábito"), ("¿Qué hábito me recomiendas?", "Elige un hábito pequeño") })
            Assert.Equal(tema, b.Di(sugerencia).Breve);
    }

    [Fact]
    public void Una_errata_encuentra_el_tema_y_su_propuesta_se_acepta_con_si()
    {
        var b = new Banco();
        // The misspelled word still maps to the focus topic, whose reply offers Sí/No to start a
        // session. Answering "sí" then starts a 25-minute focus.
        var r = b.Di("consentracion");
        Assert.Equal("Enfoque y pomodoro", r.Breve);
        Assert.Equal(["Sí", "No"], r.Sugerencias.Take(2));
        b.Di("sí");
        Assert.Equal(TimeSpan.FromMinutes(25), b.A.RestanteConcentracion);
        // With the focus running, the topic no longer offers it.
        Assert.DoesNotContain("Sí", b.Di("consentracion").Sugerencias);
    }

    [Fact]
    public void Respira_trae_sus_pasos_con_sus_segundos()
    {
        var r = new Banco().Di("respira");
        Assert.Equal(9, r.Luego.Count);
        // The nine steps alternate 4 and 6 seconds of wait, starting and ending on 4.
        Assert.Equal([4, 6, 4, 6, 4, 6, 4, 6, 4], r.Luego.Select(p => p.TiempoAviso));
        Assert.Equal("Listo. ¿Mejor?", r.Luego[^1].Texto);
    }

    [Fact]
    public void Los_sentimientos_cambian_la_cara_y_la_respuesta()
    {
        var b = new Banco();
        var cansado = b.Di("estoy muy cansado");
        // Each feeling sets the face's Animo as well as choosing the reply topic.
        Assert.Equal(Animo.Sueno, cansado.Animo);
        Assert.Equal("Agua, pausa y una sola cosa", cansado.Breve);
        Assert.Equal(Animo.Tristeza, b.Di("me siento triste").Animo);
    }

    [Fact]
    public void Como_voy_y_que_hago_ahora_miran_los_habitos()
    {
        var b = new Banco();
        b.Di("hábito leer");
        b.Datos.Habitos[0].Creado = b.Hoy.AddDays(-1);
        b.Datos.Habitos[0].Dias.Add(b.Hoy.AddDays(-1));
        // The habit was created yesterday and done yesterday. Today shows 0/1, and the week shows
        // 50 %: one day done out of the two since it was created.
        Assert.Equal("Hoy 0/1 · semana 50 %", b.Di("¿cómo voy?").Breve);
        Assert.Contains("hecho leer", b.Di("¿qué hago ahora?").Sugerencias);
    }

    [Fact]
    public void Abrirse_con_Windows_estado_y_ordenar_son_acciones_para_la_App()
    {
        var b = new Banco();
        // These commands only set Accion; the app is the one that carries out the change.
        Assert.Equal(Accion.AbrirConWindows, b.Di("ábrete con Windows").Accion);
        Assert.Equal(Accion.NoAbrirConWindows, b.Di("no te abras al encender").Accion);
        Assert.Equal(Accion.Estado, b.Di("estado").Accion);
        Assert.Equal(Accion.Ordenar, b.Di("ordenar").Accion);
    }

    [Fact]
    public void Lo_que_no_sabe_lo_dice_y_lo_marca_para_la_IA()
    {
        var r = new Banco().Di("capital de mongolia");
        // NoEntendio marks a message the rules could not answer, so that it can be passed to the
        // AI.
        Assert.True(r.NoEntendio);
        Assert.Equal("Eso no lo sé todavía", r.Breve);
    }
}
