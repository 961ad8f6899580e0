namespace PelnoFen.Core;

/// <summary>
/// La charla suelta: lo que la mascota dice porque sí, según la hora y lo que sabe de ti.
/// Las líneas rotan con Variantes, así que no repite la misma dos veces seguidas.
/// </summary>
public static class Frases
{
    /// <summary>Una frase para decir sola, o null si la charla está apagada.</summary>
    public static string? Siguiente(Datos d, DateTime ahora, Random azar)
    {
        if (!d.Charla) return null;
        var coma = string.IsNullOrWhiteSpace(d.Nombre) ? "" : ", " + d.Nombre;
        var momento = ahora.Hour switch
        {
            < 6 => "Es tardísimo. ¿Seguro que no toca dormir?",
            < 12 => $"Buena mañana{coma}. Lo difícil, mejor ahora",
            < 15 => "Después de comer cuesta arrancar. Un paseíto ayuda",
            < 20 => "La tarde rinde más de lo que parece",
            _ => "Ya es de noche. Deja preparado lo de mañana",
        };
        return Variantes.Elegir("frases", azar,
            momento,
            "¿Bebiste agua hace poco?",
            "Endereza la espalda… así, mejor",
            "Mira lejos unos segundos: tus ojos lo agradecen",
            $"Me gusta hacerte compañía{coma}",
            "Un paso pequeño hoy vale más que uno enorme mañana",
            "Si algo te ronda la cabeza, dímelo y lo apunto",
            "*tararea bajito*");
    }
}
