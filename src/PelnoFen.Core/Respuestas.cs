namespace PelnoFen.Core;

/// <summary>
/// Lo que dice la mascota: texto + un estado de ánimo
/// + una acción opcional + cuántos segundos se muestra.
/// </summary>
public sealed record Respuesta(
	string Texto,
	Animo Animo = Animo.Reposo,
	Accion Accion = Accion.Ninguna,
	int TiempoAviso = 5
)
{
	/// <summary>Versión corta para el globito; si es null, se usa el texto.</summary>
	public string? Breve { get; init; }

	/// <summary>Las opciones sugeridas al usuario, por ejemplo para pintarlas como botones.</summary>
	public IReadOnlyList<string> Sugerencias { get; init; } = Array.Empty<string>();

	/// <summary>El mensaje no encajó en nada.</summary>
	public bool NoEntendio { get; init; }

	/// <summary>Las respuestas que siguen a esta.</summary>
	public IReadOnlyList<Respuesta> Luego { get; init; } = Array.Empty<Respuesta>();

	public bool Silencioso { get; init; }

	/// <summary>Espera una respuesta del usuario a esta.</summary>
	public bool PideRespuesta { get; init; }
}
