namespace PelnoFen.Core;

/// <summary>Tema del que Obmetro puede hablar.</summary>
/// <param name="Id">Clave interna del tema.</param>
/// <param name="Titulo">Cómo se presenta el tema.</param>
/// <param name="Claves">Palabras que disparan el tema.</param>
/// <param name="Respuestas">Distintas formas de presentarlo.</param>
/// <param name="Propuesta">Idea propuesta asociada al tema, si la hay.</param>
/// <param name="Orden">Comando de terminal asociado al tema, si lo hay.</param>
public sealed record Tema(string Id, string Titulo, string Claves, string[] Respuestas,
                          string? Propuesta = null, string? Orden = null);
