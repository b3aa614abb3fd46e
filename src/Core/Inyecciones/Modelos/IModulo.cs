namespace Dalrazo.Inyecciones.Modelos
{
    /// <summary>
    ///     Módulo de la aplicación.
    /// </summary>
    public interface IModulo
    {
    }
}
