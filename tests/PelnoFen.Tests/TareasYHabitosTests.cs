/*
 * Tests creating, marking, listing and deleting tasks and habits by chat, including duplicate
 * habits, yes/no confirmations and the "debo" offer.
 */
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class TareasYHabitosTests
{
    [Fact]
    public void Tareas_y_habitos_se_crean_se_marcan_y_se_listan()
    {
        var b = new Banco();
        b.Di("tarea comprar pan");
        Assert.Equal(Animo.Alegria, b.Di("hábito leer").Animo);
        // A habit that differs only in case counts as a duplicate: the face shows surprise and
        // there is still one habit.
        Assert.Equal(Animo.Sorpresa, b.Di("hábito Leer").Animo);
        Assert.Single(b.Datos.Habitos);

        Assert.Contains("1 pendiente: comprar pan", b.Di("lista").Texto);
        b.Di("hecho comprar pan");
        Assert.True(b.Datos.Tareas[0].Hecha);

        b.Di("hábito ducharme");
        // The past-tense forms "leí" and "me duché" match their habits through word keys.
        b.Di("ya leí");
        b.Di("ya me duché");
        Assert.All(b.Datos.Habitos, h => Assert.True(h.HechoHoy(b.Hoy)));
        Assert.Equal("Todo al día", b.Di("lista").Texto);
    }

    [Fact]
    public void Lo_que_debes_hacer_se_ofrece_como_tarea_pero_no_si_lo_preguntas()
    {
        var b = new Banco();
        Assert.Equal("¿Lo anoto como tarea: «llamar al banco»?", b.Di("debo llamar al banco").Texto);
        b.Di("sí");
        Assert.Equal("llamar al banco", b.Datos.Tareas[0].Texto);
        // A question that starts with "debo" is not offered as a task.
        Assert.DoesNotContain("Sí", b.Di("¿debo dejar el café?").Sugerencias);
    }

    [Fact]
    public void Borrar_pregunta_y_solo_el_si_borra()
    {
        var b = new Banco();
        b.Di("hábito leer");
        var pregunta = b.Di("borrar leer");
        Assert.Equal(["Sí", "No"], pregunta.Sugerencias);
        // An answer other than yes cancels the pending delete.
        b.Di("no");
        Assert.Single(b.Datos.Habitos);

        b.Di("borrar leer");
        Assert.Equal("Hábito borrado", b.Di("sí").Texto);
        Assert.Empty(b.Datos.Habitos);
    }
}
