/*
 * Declares Tipo, an enum with fifteen named kinds.
 */
namespace PelnoFen.Core;

public enum Tipo
{
    /// <summary>
    /// Vacio comes first, so default(Tipo) is Vacio.
    /// </summary>
    Vacio, Tarea, Habito, Hecho, Recordar, Temporizador, Concentracion,
    Detener, Estado, Ordenar, Lista, Ayuda, Saludo, Borrar, Desconocido
}
