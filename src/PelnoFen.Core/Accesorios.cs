using System.Security.Cryptography;
using System.Text.Json;

namespace PelnoFen.Core;

public sealed record Accesorio(
	string Id,
	string Nombre,
	Requisito Requisito,
	int Cantidad = 0,
	string? Pack = null
)
{
	/// <summary>
	/// Any requirement other than Racha or DiasJuntos is described as coming from a pack.
	/// </summary>
	public string Como => Requisito switch
	{
		Requisito.Racha => $"Llega a {Cantidad} días seguidos en un hábito",
		Requisito.DiasJuntos => $"Usa la mascota {Cantidad} días",
		_ => "Viene en el pack «" + Packs.Nombre(Pack) + "»",
	};
}

/// <summary>Los packs de accesorios que se consiguen canjeando un código.</summary>
public static class Packs
{
	public const string Fiesta = "fiesta";
	public const string Elegante = "elegante";

	public static string Nombre(string? pack) => pack switch
	{
		Fiesta => "Fiesta",
		Elegante => "Elegante",
		_ => pack!,
	};
}

/// <summary>
/// El vestidor de desbloqueos: los accesorios se ganan por uso (días de
/// convivencia), por constancia (rachas) o canjeando el código de un pack.
/// </summary>
public static partial class Armario
{
	/// <summary>
	/// Pack items carry no Cantidad; they are owned through Datos.Packs, never through
	/// Desbloqueados.
	/// </summary>
	public static readonly IReadOnlyList<Accesorio> Todos =
	[
		new Accesorio("rubor", "Mejillas", Requisito.DiasJuntos, 3),
		new Accesorio("lentes", "Lentes de sol", Requisito.Racha, 3),
		new Accesorio("gorra", "Gorra", Requisito.Racha, 7),
		new Accesorio("audifonos", "Audífonos", Requisito.DiasJuntos, 14),
		new Accesorio("corona", "Corona", Requisito.Racha, 30),
		// De los packs: se ganan canjeando el código del pack, no con rachas.
		new Accesorio("gorro-fiesta", "Gorro de fiesta", Requisito.Pack, Pack: Packs.Fiesta),
		new Accesorio("bigote", "Bigote", Requisito.Pack, Pack: Packs.Fiesta),
		new Accesorio("monoculo", "Monóculo", Requisito.Pack, Pack: Packs.Elegante),
		new Accesorio("pajarita", "Pajarita", Requisito.Pack, Pack: Packs.Elegante),
	];

	/// <summary>
	/// Returns null for an unknown id.
	/// </summary>
	public static Accesorio? Buscar(string id) => Todos.FirstOrDefault(a => a.Id == id);

	/// <summary>La mejor racha de todos los hábitos.</summary>
	public static int MejorRacha(Datos d, DateOnly hoy) =>
		d.Habitos.Count == 0 ? 0 : d.Habitos.Max(h => h.Racha(hoy));

	/// <summary>Si lo tiene: desbloqueado, o de un pack canjeado.</summary>
	public static bool Tiene(Datos d, Accesorio a) =>
		a.Requisito == Requisito.Pack ? d.Packs.Contains(a.Pack!) : d.Desbloqueados.Contains(a.Id);

	/// <summary>Marca como ganados los que cumplan y devuelve los nuevos.</summary>
	public static IReadOnlyList<Accesorio> Revisar(Datos d, DateOnly hoy)
	{
		// One habit reaching the count is enough; with no habits the best streak is 0.
		var racha = MejorRacha(d, hoy);
		// Already unlocked ids are skipped, so each item is returned only once; nothing is removed
		// here, so a broken streak keeps what it earned.
		var nuevos = Todos.Where(a =>
			!d.Desbloqueados.Contains(a.Id) && a.Requisito switch
			{
				Requisito.Racha => racha >= a.Cantidad,
				Requisito.DiasJuntos => d.DiasDeUso >= a.Cantidad,
				Requisito.Pack => false, // los packs entran al canjear su código
				_ => false,
			}).ToList();
		foreach (var a in nuevos) d.Desbloqueados.Add(a.Id);
		return nuevos;
	}

	/// <summary>Pone un accesorio, o lo quita (null). No deja usar uno que no esté ganado.</summary>
	public static bool Poner(Datos d, string? id)
	{
		if (id is null) { d.Accesorio = null; return true; }
		var a = Buscar(id);
		// Unknown ids and items not yet earned are rejected, and the current accessory stays as it
		// was.
		if (a is null || !Tiene(d, a)) return false;
		d.Accesorio = id;
		return true;
	}

	/// <summary>La clave pública con la que se comprueban los códigos.</summary>
	public const string ClavePublica =
		"MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEuQ+qP2OafKMjoy6/Er6AC02" +
		"ajpLHpA+OZFt9fCKdZvElsONBHqofnzuf9YdHDBGNc3jTQMi2+LK+CZFTODUHnA==";

	/// <summary>Canjea un código: si es válido, el pack entra al
	/// armario y se devuelve su nombre. Un pack ganado nunca se pierde.</summary>
	public static string? Canjear(Datos d, string codigo, string clavePublica = ClavePublica)
	{
		var pack = LeerCodigo(codigo, clavePublica);
		if (pack is null) return null;
		// Redeeming the same pack again adds no duplicate but still returns its name.
		if (!d.Packs.Contains(pack)) d.Packs.Add(pack);
		return pack;
	}

	/// <summary>Un código firmado con la clave privada:
	/// «PANA-datos.firma», en texto para pegar en un correo. Los datos
	/// son el pack y un id de pedido, en JSON; cambiar un
	/// byte invalida la firma.</summary>
	public static string Firmar(string pack, ECDsa clavePrivada, Guid? id = null)
	{
		// The id is the first 8 hex digits of the Guid ("N" has no hyphens), so two codes for the
		// same pack differ.
		var datos = JsonSerializer.SerializeToUtf8Bytes(new
		{
			p = pack,
			i = (id ?? Guid.NewGuid()).ToString("N")[..8],
		});
		var firma = clavePrivada.SignData(datos, HashAlgorithmName.SHA256);
		return "PANA-" + Base64Url(datos) + "." + Base64Url(firma);
	}

	/// <summary>
	/// El pack de un código hecho con <see cref="Firmar"/>, solo si su firma es de la clave
	/// privada que va con <paramref name="clavePublica"/>; con cualquier otra cosa, null.
	/// </summary>
	public static string? LeerCodigo(string codigo, string clavePublica)
	{
		var texto = (codigo ?? "").Trim();
		if (!texto.StartsWith("PANA-", StringComparison.Ordinal)) return null;
		var partes = texto[5..].Split('.');
		if (partes.Length != 2) return null;
		try
		{
			var datos = Base64Url(partes[0]);
			using var clave = ECDsa.Create();
			clave.ImportSubjectPublicKeyInfo(Convert.FromBase64String(clavePublica), out _);
			if (!clave.VerifyData(datos, Base64Url(partes[1]), HashAlgorithmName.SHA256)) return null;
			using var json = JsonDocument.Parse(datos);
			return json.RootElement.TryGetProperty("p", out var p) && p.ValueKind == JsonValueKind.String
				&& p.GetString() is { Length: > 0 } pack ? pack : null;
		}
		catch (Exception e) when (e is FormatException or CryptographicException or JsonException)
		{
			return null;
		}
	}

	/// <summary>
	/// URL-safe Base64 with no '=' padding: '+' becomes '-' and '/' becomes '_'.
	/// </summary>
	private static string Base64Url(byte[] datos) =>
		Convert.ToBase64String(datos).TrimEnd('=').Replace('+', '-').Replace('/', '_');

	private static byte[] Base64Url(string texto)
	{
		var normal = texto.Replace('-', '+').Replace('_', '/');
		// Pads back to a multiple of 4: length 10 gets two '=', length 12 gets none.
		return Convert.FromBase64String(normal.PadRight(normal.Length + (4 - normal.Length % 4) % 4, '='));
	}
}
