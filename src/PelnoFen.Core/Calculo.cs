using System.Globalization;
using System.Text.RegularExpressions;

namespace PelnoFen.Core;

/// <summary>
/// La calculadora de Obmetro: sin librerías, un parser pequeño con precedencia
/// de operadores y paréntesis. «Cuánto es 250 * 1,21», «15 por ciento de
/// 200» y «48 entre 6» salen solos; lo que no sea una cuenta, no se toca.
/// </summary>
public static partial class Calculo
{
    public static bool Intentar(string texto, out string resultado)
    {
        resultado = "";
        // Lo que sobra de una pregunta no puede confundir al parser.
        var s = " " + Comandos.Normalizar(texto).Replace('¿', ' ').Replace('?', ' ').Replace('=', ' ') + " ";
        // " cuanto " goes last because it begins the longer phrases and would leave "es", "son" or
        // "da" behind.
        foreach (var p in new[] { " cuanto es ", " cuanto son ", " cuanto da ",
                                  " calcula ", " calcular ", " cuanto " })
            s = s.Replace(p, " ");
        // «15 por ciento de 200» antes de tocar las palabras sueltas.
        s = PorcentajeRegex().Replace(s, "(${a}/100*${b})");
        // Runs after the percentage rewrite, which needs the words "por ciento" intact.
        s = VecesRegex().Replace(s, "*"); // «4 x 7»
        // Commas become dots only after the regexes, which accept both. Spaces go last because the
        // word replacements rely on them, so "48 entre 6" becomes "48/6". "dividido entre" and
        // "dividido por" go first, or " entre " and " por " would leave "dividido" behind.
        s = s.Replace(" dividido entre ", "/").Replace(" dividido por ", "/")
             .Replace(" por ", "*").Replace(" entre ", "/")
             .Replace(" dividido ", "/").Replace(" mas ", "+")
             .Replace(" menos ", "-")
             .Replace(",", ".").Replace(" ", "");
        // Searching from index 1 ignores a leading minus, so "-5" on its own is not taken as a
        // calculation.
        if (s.Length < 3 || !s.Any(char.IsDigit) || s.IndexOfAny(['+', '-', '*', '/'], 1) < 0)
            return false; // a una palabra normal que solo lleve algún guion, ni entrarle
        if (s.Any(c => !char.IsDigit(c) && "+-*/().".IndexOf(c) < 0))
            return false;
        try
        {
            var p = 0;
            var valor = Suma(s, ref p);
            // Leftover input means the parser stopped early, as in "2+3)". Division by zero gives
            // Infinity or NaN. Both cases are refused.
            if (p != s.Length || double.IsNaN(valor) || double.IsInfinity(valor))
                return false;
            // Up to four decimals with a comma separator, so 250*1,21 gives "302,5".
            resultado = Math.Round(valor, 4).ToString("0.####", CultureInfo.GetCultureInfo("es-ES"));
            return true;
        }
        catch (FormatException) { return false; }
    }

    // ---- el parser: cada grado llama al de arriba ----

    private static double Suma(string s, ref int p)
    {
        // The left-to-right loop keeps a-b-c as (a-b)-c, so 8-3-2 gives 3. Calling Producto first
        // gives 2+3*4 = 14.
        var v = Producto(s, ref p);
        while (p < s.Length && (s[p] == '+' || s[p] == '-'))
        {
            var op = s[p++];
            var b = Producto(s, ref p);
            v = op == '+' ? v + b : v - b;
        }
        return v;
    }

    private static double Producto(string s, ref int p)
    {
        var v = Factor(s, ref p);
        while (p < s.Length && (s[p] == '*' || s[p] == '/'))
        {
            var op = s[p++];
            var b = Factor(s, ref p);
            v = op == '*' ? v * b : v / b;
        }
        return v;
    }

    private static double Factor(string s, ref int p)
    {
        if (p >= s.Length) throw new FormatException();
        // The recursion lets minus signs stack, so "--5" is 5.
        if (s[p] == '-') { p++; return -Factor(s, ref p); }
        if (s[p] == '(')
        {
            p++;
            var v = Suma(s, ref p);
            if (p >= s.Length || s[p] != ')') throw new FormatException();
            p++;
            return v;
        }
        var a = p;
        while (p < s.Length && (char.IsDigit(s[p]) || s[p] == '.')) p++;
        if (p == a) throw new FormatException();
        return double.Parse(s[a..p], CultureInfo.InvariantCulture);
    }

    // «15 por ciento de 200» / «15% de 200» → «(15/100*200)», antes de cambiar
    // las palabras sueltas.
    [GeneratedRegex(@"(?<a>\d+(?:[.,]\d+)?)\s*(?:%|por ciento)\s*de\s*(?<b>\d+(?:[.,]\d+)?)")]
    private static partial Regex PorcentajeRegex();

    // La x de «4x7» o «4 x 7», solo entre dos números: nunca toca una palabra.
    [GeneratedRegex(@"(?<=\d)\s*x\s*(?=\d)")]
    private static partial Regex VecesRegex();
}
