/*
 * Advances Banco's clock with Pasar to check that reminders, timers and focus sessions fire on the
 * tick only when due. Also checks that "detener" stops them and that dated reminders show up in
 * the agenda.
 */
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class TiempoTests
{
    [Fact]
    public void Un_recordatorio_avisa_en_el_tick_solo_cuando_toca()
    {
        var b = new Banco();
        b.Di("recordar beber agua en 10 min");
        Assert.Single(b.Datos.Recordatorios);

        Assert.Empty(b.Pasar(TimeSpan.FromMinutes(9)));
        // Nothing fires at 9 minutes. One notice fires at 10, with a 15-second display, and the
        // reminder is removed once it has fired.
        var aviso = Assert.Single(b.Pasar(TimeSpan.FromMinutes(1)));
        Assert.Contains("beber agua", aviso.Texto);
        Assert.Equal(15, aviso.TiempoAviso);
        Assert.Empty(b.Datos.Recordatorios);
    }

    [Fact]
    public void Temporizador_y_concentracion_terminan_en_el_tick_y_detener_los_para()
    {
        var b = new Banco();
        b.Di("temporizador 10");
        Assert.Equal(Animo.Concentracion, b.Di("concentración 25").Animo);
        Assert.Equal(TimeSpan.FromMinutes(25), b.A.RestanteConcentracion);

        // The 10-minute timer ends at 10. The focus ends 15 minutes later, at 25, with a happy
        // face, and FinConcentracion is cleared.
        Assert.Contains("10 min", Assert.Single(b.Pasar(TimeSpan.FromMinutes(10))).Texto);
        var fin = Assert.Single(b.Pasar(TimeSpan.FromMinutes(15)));
        Assert.Equal(Animo.Alegria, fin.Animo);
        Assert.Null(b.A.FinConcentracion);

        b.Di("temporizador 5");
        b.Di("concentración 15");
        // Stop picks one of several wordings, so the test accepts any of them. It clears both the
        // focus and the timer reminder, and nothing fires afterwards.
        Assert.Contains(b.Di("detener").Texto, new[] { "Detenido", "Parado", "Listo, lo paré", "Ya no corre nada" });
        Assert.Null(b.A.FinConcentracion);
        Assert.Empty(b.Datos.Recordatorios);
        Assert.Empty(b.Pasar(TimeSpan.FromMinutes(20)));
    }

    [Fact]
    public void Agendar_para_mañana_y_ver_la_agenda()
    {
        var b = new Banco();
        var r = b.Di("recordar dentista mañana a las 9");
        Assert.Equal("Agendado mañana a las 9:00", r.Breve);
        // The reminder is dated the day after Banco's current day, at 9:00, and the agenda lists
        // it as "mañana".
        Assert.Equal(new DateTime(2026, 3, 11, 9, 0, 0), Assert.Single(b.Datos.Recordatorios).Cuando);
        Assert.Equal("Tu agenda:\n• mañana a las 9:00: dentista", b.Di("agenda").Texto);
    }
}
