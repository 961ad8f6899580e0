/*
 * Unit tests for the rule helpers behind the commands. They cover duration parsing, habit streaks
 * and the usual hour, proactive coach messages, the calculator, word keys with typo tolerance,
 * task lookup and non-repeating variants.
 */
using PelnoFen.Core;

namespace PelnoFen.Tests;

public class ReglasTests
{
    [Fact]
    public void TryDuracion_acepta_un_numero_y_una_unidad_hasta_un_dia()
    {
        TimeSpan Lee(string s) => Comandos.TryDuracion(s, out var d) ? d : TimeSpan.MinValue;
        // A bare number means minutes, and a decimal comma is allowed (1,5 h = 90 min). The limit
        // is one day inclusive, so 1440 min passes and 1441 fails. Zero, unknown units, two parts,
        // words, empty and null are all rejected.
        Assert.Equal(TimeSpan.FromMinutes(5), Lee("5"));
        Assert.Equal(TimeSpan.FromMinutes(90), Lee("1,5 h"));
        Assert.Equal(TimeSpan.FromSeconds(30), Lee("30 seg"));
        Assert.Equal(TimeSpan.FromHours(24), Lee("1440 min"));
        foreach (var mal in new[] { "1441 min", "0", "5 años", "1 h 30 min", "pronto", "", null })
            Assert.False(Comandos.TryDuracion(mal, out _), mal);
    }

    [Fact]
    public void La_racha_cuenta_hasta_ayer_mientras_hoy_sigue_abierto_y_se_corta_en_un_hueco()
    {
        var hoy = new DateOnly(2026, 3, 10);
        var h = new Habito { Dias = [hoy.AddDays(-5), hoy.AddDays(-4), hoy.AddDays(-2), hoy.AddDays(-1)] };
        // Days −5, −4, −2 and −1 are done. Today is still open, so the streak counts back from
        // yesterday: −1 and −2 give 2, then the gap at −3 stops it. Adding today makes 3. Two days
        // later yesterday is missing, so the streak is 0. Seen from −3, which is not done, it
        // counts −4 and −5.
        Assert.Equal(2, h.Racha(hoy));
        h.Dias.Add(hoy);
        Assert.Equal(3, h.Racha(hoy));
        Assert.Equal(0, h.Racha(hoy.AddDays(2)));
        Assert.Equal(2, h.Racha(hoy.AddDays(-3)));

        Assert.Null(h.HoraHabitual());
        h.Horas.AddRange([600, 480, 540, 1200, 510]);
        // The usual hour is the median of the stored minutes: sorted 480, 510, 540, 600, 1200
        // gives 540. With no hours stored it is null.
        Assert.Equal(540, h.HoraHabitual());
    }

    [Fact]
    public void El_entrenador_saluda_recuerda_y_avisa_de_la_racha_una_vez_al_dia()
    {
        var hoy = new DateOnly(2026, 3, 10);
        var d = new Datos { UltimoSaludo = hoy.AddDays(-1) };
        var leer = new Habito { Texto = "leer", Dias = [hoy.AddDays(-2), hoy.AddDays(-1)], Horas = [480, 480, 485, 490, 500] };
        d.Habitos.Add(leer);

        // Nothing is said at 5:00. At 7:00 a silent greeting comes, and only once per day, so 7:30
        // is quiet.
        Assert.Null(Entrenador.Proactivo(d, new DateTime(2026, 3, 10, 5, 0, 0)));
        var hola = Entrenador.Proactivo(d, new DateTime(2026, 3, 10, 7, 0, 0))!;
        Assert.StartsWith("¡Buenos días!", hola.Texto);
        Assert.True(hola.Silencioso);
        Assert.Null(Entrenador.Proactivo(d, new DateTime(2026, 3, 10, 7, 30, 0)));

        // The median of 480, 480, 485, 490, 500 is 485 minutes, shown as 8:05. The nudge comes
        // only once, so 8:20 is silent.
        Assert.Equal("Sueles hacer «leer» sobre las 8:05. ¿Vamos?", Entrenador.Proactivo(d, new DateTime(2026, 3, 10, 8, 10, 0))!.Texto);
        Assert.Null(Entrenador.Proactivo(d, new DateTime(2026, 3, 10, 8, 20, 0)));

        d.Habitos.Add(new Habito { Texto = "correr", Dias = [hoy.AddDays(-3), hoy.AddDays(-2), hoy.AddDays(-1)] });
        // In the evening, a streak that has not been done today gets one warning; 21:00 is silent.
        Assert.Equal("Tu racha de 3 días con «correr» se pierde hoy. Aún hay tiempo", Entrenador.Proactivo(d, new DateTime(2026, 3, 10, 20, 30, 0))!.Texto);
        Assert.Null(Entrenador.Proactivo(d, new DateTime(2026, 3, 10, 21, 0, 0)));
    }

    [Fact]
    public void La_calculadora_respeta_la_precedencia_y_rechaza_lo_que_no_es_una_cuenta()
    {
        string? Cuenta(string s) => Calculo.Intentar(s, out var r) ? r : null;
        // Multiplication binds tighter than addition, and subtraction runs left to right (8 − 3 −
        // 2 = 3). "% de", "x", "entre" and "dividido entre/por" are accepted. Words, a leading
        // minus, unbalanced parentheses, division by zero and hyphenated words are not treated as
        // sums.
        Assert.Equal("14", Cuenta("2 + 3 * 4"));
        Assert.Equal("3", Cuenta("8 - 3 - 2"));
        Assert.Equal("30", Cuenta("15% de 200"));
        Assert.Equal("28", Cuenta("4 x 7"));
        Assert.Equal("8", Cuenta("48 entre 6"));
        Assert.Equal("4", Cuenta("8 dividido entre 2"));
        Assert.Equal("4", Cuenta("8 dividido por 2"));
        foreach (var no in new[] { "hola", "-5", "2+3)", "5/0", "bien-estar", "(2+3" })
            Assert.Null(Cuenta(no));
    }

    [Fact]
    public void Las_claves_juntan_variantes_y_perdonan_erratas_pero_no_en_palabras_cortas()
    {
        // Clave folds plurals, verb forms and accents to one key. Parecido scores a typo between
        // 0.5 and 0.99, but gives 0 for short words and for unrelated words, even ones with a
        // shared start. Claves drops punctuation, filler words and duplicates. Coincidencia totals
        // 1 + 5/6 for these lists.
        Assert.Equal(Lengua.Clave("hábitos"), Lengua.Clave("hábito"));
        Assert.Equal(Lengua.Clave("leí"), Lengua.Clave("leer"));
        Assert.Equal(Lengua.Clave("duermo"), Lengua.Clave("dormir"));
        Assert.Equal(0, Lengua.Parecido(Lengua.Clave("habitación"), Lengua.Clave("hábito")));
        Assert.Equal([Lengua.Clave("comprar"), "pan"], Lengua.Claves("¡Tengo que comprar el pan, el PAN!"));
        Assert.InRange(Lengua.Parecido(Lengua.Clave("consentracion"), Lengua.Clave("concentracion")), 0.5, 0.99);
        Assert.Equal(0, Lengua.Parecido("gato", "pato"));
        Assert.Equal(0, Lengua.Parecido(Lengua.Clave("consentracion"), Lengua.Clave("contento")));
        Assert.Equal(1 + 5 / 6d, Lengua.Coincidencia(["pan", "tomat", "lech"], ["pan", "tomate", "leche"]), 6);
    }

    [Fact]
    public void Encontrar_borra_tambien_las_hechas_pero_ya_solo_marca_las_pendientes()
    {
        var b = new Banco();
        b.Di("tarea llamar al banco");
        b.Di("hecho llamar al banco");
        // After a task is marked done, the default search skips it, but incluirHechas finds it, so
        // the delete command still asks about it.
        Assert.Equal((null, null), b.A.Encontrar("llamar al banco"));
        Assert.NotNull(b.A.Encontrar("llamar al banco", incluirHechas: true).Tarea);
        Assert.Equal("¿Borro la tarea «llamar al banco»?", b.Di("borrar llamar al banco").Texto);
    }

    [Fact]
    public void Variantes_no_repite_la_ultima_de_la_misma_clave()
    {
        var azar = new Random(3);
        // Uses a seeded random. Each pick for the same key must differ from the previous pick for
        // that key.
        var antes = Variantes.Elegir("prueba-reglas", azar, "a", "b", "c");
        for (var i = 0; i < 50; i++)
        {
            var ahora = Variantes.Elegir("prueba-reglas", azar, "a", "b", "c");
            Assert.NotEqual(antes, ahora);
            antes = ahora;
        }
    }
}
