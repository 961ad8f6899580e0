namespace PelnoFen.Core;

/// <summary>Un mensaje de un chat con la mascota (el humano o la mascota).</summary>
public sealed record MensajeIa(bool DelUsuario, string Texto);
