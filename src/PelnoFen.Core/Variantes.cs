namespace PelnoFen.Core;

/// <summary>
/// Elige una variante de una serie de textos para que la Mascota no repita la misma línea dos veces seguidas.
///
/// El "último" se guarda POR CLAVE: cada clave lleva su propia memoria y no se pisan unas a otras.
///
/// Es estático sobre un Random compartido, con la "última" en un diccionario por clave, y lockeado
/// para poder elegir desde varios hilos. Se puede pasar un Random propio (por ejemplo con semilla fija).
/// </summary>
public static class Variantes
{
    private static readonly Random Comun = new();
    // "última" por clave: cada texto con variantes lleva su propia memoria.
    private static readonly Dictionary<string, int> Ultima = new();
    private static readonly object Cierre = new();

    /// <summary>
    /// Una opción al azar — sin repetir la última <b>de esa misma clave</b>. Si no se pasa
    /// <paramref name="azar"/>, se usa el Random compartido.
    /// </summary>
    public static string Elegir(string clave, Random? azar, params string[] opciones)
    {
        // Corto circuito antes del lock: con una sola opción no hay nada que elegir.
        if (opciones.Length == 1) return opciones[0];

        lock (Cierre)
        {
            var rng = azar ?? Comun;
            var indice = rng.Next(opciones.Length);
            // On a repeat, shift 1 to n-1 places modulo n. With 3 options and previa 1, Next(2)
            // gives 0 or 1, landing on 2 or 0, never on 1.
            if (Ultima.TryGetValue(clave, out var previa) && indice == previa)
                indice = (indice + 1 + rng.Next(opciones.Length - 1)) % opciones.Length;
            // The index is stored, not the text, so reusing a key with another option list
            // compares positions.
            Ultima[clave] = indice;
            return opciones[indice];
        }
    }
}
