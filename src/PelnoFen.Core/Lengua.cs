using System.Text.RegularExpressions;

namespace PelnoFen.Core;

/// <summary>
/// Lo poco de gramática que necesita Obmetro: partir en palabras, llevar cada una a su clave
/// (que «hábitos» y «hábito», o «leí» y «leer», sean la misma) y medir cuánto se parecen dos
/// claves, para perdonar los errores de tecleo («consentracion»).
/// </summary>
public static partial class Lengua
{
    /// <summary>Palabras de relleno: no dicen de qué se habla.</summary>
    private static readonly HashSet<string> Relleno =
    [
        "el", "la", "los", "las", "lo", "un", "una", "unos", "unas", "de", "del", "al", "a", "en", "y", "e",
        "o", "u", "que", "con", "por", "para", "sin", "mi", "mis", "tu", "tus", "su", "sus", "me", "te", "se",
        "le", "les", "nos", "es", "son", "ser", "soy", "eres", "estoy", "esta", "estas", "este", "esto", "eso",
        "ese", "esa", "muy", "mas", "ya", "no", "si", "pero", "como", "cuando", "donde", "hay", "yo", "algo",
        "alguna", "algun", "hoy", "ahora", "bien", "tan", "cual", "quien", "mucho", "poco", "otro", "otra",
        "porque", "pues", "entonces", "tambien", "dime", "oye", "hola", "favor", "puedo", "puedes", "debo",
        "hacer", "hago", "tengo", "tener", "quiero", "sabes", "sobre", "cosa", "cosas",
    ];

    /// <summary>Terminaciones que se quitan, de la más larga a la más corta.</summary>
    private static readonly string[] Finales =
    [
        "aciones", "amientos", "amiento", "imiento", "mente", "acion", "iendo", "ieron", "ando", "aron",
        "ados", "adas", "idos", "idas", "arme", "erme", "irme", "arse", "erse", "irse",
        "ado", "ada", "ido", "ida", "ar", "er", "ir", "es", "os", "as", "s", "a", "e", "i", "o",
    ];

    /// <summary>En minúsculas, sin tildes y sin signos: solo las palabras.</summary>
    public static List<string> Palabras(string texto)
    {
        var palabras = new List<string>();
        var actual = new System.Text.StringBuilder();
        foreach (var c in Comandos.Normalizar(texto ?? "") + " ")
        {
            if (char.IsLetterOrDigit(c)) { actual.Append(c); continue; }
            if (actual.Length > 0) palabras.Add(actual.ToString());
            actual.Clear();
        }
        return palabras;
    }

    /// <summary>La forma clave de una palabra: sin tildes y sin la terminación (plural, género, tiempo).</summary>
    public static string Clave(string palabra)
    {
        var p = string.Concat(Palabras(palabra));
        // The stem keeps at least two letters, so "leí" and "leer" both give "le"; "-ación" needs
        // six, so "habitación" doesn't become "hábito".
        var f = Finales.FirstOrDefault(f => p.EndsWith(f, StringComparison.Ordinal)
                                            && p.Length - f.Length >= (f.StartsWith("acion", StringComparison.Ordinal) ? 6 : 2));
        if (f is not null) p = p[..^f.Length];
        // Stem-changing verbs share the key: "duermo" and "dormir", "empiezo" and "empezar".
        return Diptongo().Replace(p, m => m.Value == "ie" ? "e" : "o");
    }

    /// <summary>Las claves de las palabras que significan algo, sin repetir y en orden.</summary>
    public static List<string> Claves(string texto) =>
        Palabras(texto).Where(p => !Relleno.Contains(p)).Select(Clave).Where(c => c.Length > 0).Distinct().ToList();

    /// <summary>
    /// 1 si es la misma clave; menos de 1 si se parecen (una empieza por la otra y la cubre casi entera, o una errata:
    /// una letra en las de 8 o más, dos en las de 10 o más); 0 si no. Las claves cortas solo valen iguales.
    /// </summary>
    public static double Parecido(string a, string b)
    {
        if (a == b) return 1;
        var corta = Math.Min(a.Length, b.Length);
        var larga = Math.Max(a.Length, b.Length);
        if (corta < 5) return 0;
        // A prefix counts when it covers most of the other key: "trist" fits "tristez", not "habitacion".
        if ((a.StartsWith(b, StringComparison.Ordinal) || b.StartsWith(a, StringComparison.Ordinal)) && corta >= 0.7 * larga)
            return (double)corta / larga;
        var distancia = Distancia(a, b);
        return distancia <= (larga >= 10 ? 2 : larga >= 8 ? 1 : 0) ? 1 - (double)distancia / larga : 0;
    }

    /// <summary>Cuánto encaja lo buscado: la suma, por cada clave buscada, de su mejor parecido.</summary>
    public static double Coincidencia(IEnumerable<string> buscadas, IReadOnlyCollection<string> claves) =>
        buscadas.Sum(b => claves.Count == 0 ? 0 : claves.Max(c => Parecido(b, c)));

    /// <summary>Letras que hay que cambiar, poner o quitar para pasar de una a otra (Levenshtein).</summary>
    private static int Distancia(string a, string b)
    {
        var previa = Enumerable.Range(0, b.Length + 1).ToArray();
        for (var i = 1; i <= a.Length; i++)
        {
            var fila = new int[b.Length + 1];
            fila[0] = i;
            for (var j = 1; j <= b.Length; j++)
                fila[j] = Math.Min(Math.Min(fila[j - 1], previa[j]) + 1, previa[j - 1] + (a[i - 1] == b[j - 1] ? 0 : 1));
            previa = fila;
        }
        return previa[b.Length];
    }

    /// <summary>«ie» y «ue» de raíz (no el «que» ni el «gue»).</summary>
    [GeneratedRegex("ie|(?<![qg])ue")]
    private static partial Regex Diptongo();
}
