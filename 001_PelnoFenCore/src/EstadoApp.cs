using System.Runtime.Versioning;
using System.Text.Json;

namespace PelnoFen.Core;

/// <summary>
/// Ninguna is the zero value, so a default or unset Accion means no action.
/// </summary>
public enum Accion
{
    Ninguna, Estado, Ordenar, AbrirConWindows, NoAbrirConWindows
}

public enum Animo
{
    Reposo, Escucha, Alegria, Sorpresa, Enojo, Tristeza, Sueno, Concentracion
}

public enum Requisito { Racha, DiasJuntos, Pack }
