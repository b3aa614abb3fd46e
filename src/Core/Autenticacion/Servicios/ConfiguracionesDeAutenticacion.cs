/*
 * Registers cookie authentication and the authorization services as IServiceCollection extensions;
 * neither method reads the options argument.
 */
using Dalrazo.Inyecciones.Configuraciones;

namespace Dalrazo.Autenticacion.Servicios
{
    /// <summary>
    ///     Configura la autenticación y la autorización.
    /// </summary>
    public static class ConfiguracionesDeAutenticacion
    {
        /// <summary>
        /// AddAuthentication is called without naming a default scheme, and AddCookie adds the
        /// cookie handler under its default scheme name.
        /// </summary>
        public static void ConfiguraAutenticacion(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddAuthentication().AddCookie();
        public static void ConfiguraAutorizacion(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddAuthorization();
    }
}
