namespace Dalrazo.Inyecciones.Configuraciones
{
    /// <summary>
    ///     Opciones de configuración de la aplicación.
    /// </summary>
    public class ProveedorDeOpcionesDeConfiguracion
    {
        /// <summary>
        /// Middleware types, applied in list order after authorization by ConfiguraMiddlewares.
        /// </summary>
        public List<Type> Middlewares { get; } = [];
    }
}
