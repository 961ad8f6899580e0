/*
 * Tests the screen-time watcher. Nothing is counted until the user opts in, and time per program
 * accumulates with a cap on each look. Comments on distraction and long stretches are not
 * repeated, and the counts restart each day.
 */
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class ObservadorTests
{
    [Fact]
    public void Mirar_cuenta_el_programa_lo_resume_y_dejar_de_mirar_lo_borra()
    {
        var b = new Banco();
        // Without opt-in a look returns nothing, and asking for screen time explains how to turn
        // it on.
        Assert.Null(b.A.Mirar("chrome", "Inicio", 0));
        Assert.Equal("No estoy mirando lo que haces. Si quieres que lo cuente, dime «mira lo que hago».", b.Di("tiempo de pantalla").Texto);

        b.Di("mira lo que hago");
        Assert.True(b.Datos.Observar);
        for (var i = 0; i < 12; i++)
        {
            b.A.Mirar("chrome", "Inicio", 0);
            b.Ahora += TimeSpan.FromSeconds(10);
        }
        // Twelve looks 10 s apart: the first has no earlier look, so 11 × 10 = 110 s are counted.
        // That total is shown as 2 min.
        Assert.Equal(110, b.Datos.Uso["chrome"]);
        Assert.Equal("Hoy: chrome 2 min.", b.Di("¿en qué se me fue el día?").Texto);

        b.Di("deja de mirar");
        Assert.False(b.Datos.Observar);
        // Stopping the watch also erases the usage already collected.
        Assert.Empty(b.Datos.Uso);
    }

    [Fact]
    public void Comenta_la_distraccion_en_foco_y_la_falta_de_pausa_sin_repetirse()
    {
        var d = new Datos();
        var o = new Observador(d, new Random(1));
        var t = new DateTime(2026, 3, 10, 9, 0, 0);
        var foco = TimeSpan.FromMinutes(20);

        // During focus, a video page triggers a silent, annoyed comment. Five minutes later the
        // same kind of page draws no comment.
        var r = o.Mirar("firefox", "YouTube - música", t, 0, foco);
        Assert.Equal(Animo.Enojo, r!.Animo);
        Assert.True(r.Silencioso);
        Assert.Null(o.Mirar("firefox", "YouTube", t.AddMinutes(5), 0, foco));
        Assert.Null(o.Mirar("code", "Program.cs", t.AddMinutes(11), 0, null));

        // A look counts at most 10 s since the last one, and idle time counts nothing.
        o.Mirar("code", "x", t.AddMinutes(12), 400, null);
        Assert.Equal(10, d.Uso["code"]);
        Assert.Null(o.Mirar("code", "x", t.AddMinutes(100), 0, null));
        // At 190 minutes, with no idle gaps reported, it remarks on working without a break.
        // Twenty minutes later it stays silent.
        Assert.Contains("sin pausa", o.Mirar("code", "x", t.AddMinutes(190), 0, null)!.Texto);
        Assert.Null(o.Mirar("code", "x", t.AddMinutes(210), 0, null));

        // A new day starts the count again.
        o.Mirar("code", "x", t.AddDays(1), 0, null);
        // The next day drops yesterday's counts, leaving only the program just looked at.
        Assert.Equal(["code"], d.Uso.Keys);
    }
}
