/*
 * Registers a database connection per scope, EF Core options built over that same connection, and
 * every concrete DbContext exported by the modules' assemblies. The engine comes from the options'
 * IProveedorDeBd, and ConfiguraEF resolves DbConnection from the container, so ConfiguraBd must
 * also be registered for the options to resolve.
 */
using System.Data.Common;
using Dalrazo.Inyecciones.Configuraciones;
using Microsoft.EntityFrameworkCore;

namespace Dalrazo.Bd.Configuraciones.OpcionesDeInyeccionDeBd
{
    /// <summary>
    ///     Configura la base de datos, EF y las unidades de trabajo.
    /// </summary>
    public static class ConfiguracionesDeBd
    {
        public static void ConfiguraBd(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddScoped(_ => p_opciones.Bd.CreaConexion(p_opciones.CadenaDeConexion));
        /// <summary>
        /// Registers the non-generic DbContextOptions type, so contexts must take DbContextOptions,
        /// not DbContextOptions&lt;T&gt;, in their constructors.
        /// </summary>
        public static void ConfiguraEF(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
            => p_servicios.AddScoped(p => p_opciones.Bd.ConfiguraEF(new(), p.GetRequiredService<DbConnection>()).Options);
        public static void ConfiguraUnidadesDeTrabajo(this IServiceCollection p_servicios, ProveedorDeOpcionesDeInyeccion p_opciones)
        {
            // IsSubclassOf matches indirect descendants too. Two modules from one assembly would
            // register each context twice.
            foreach (var tipo in p_opciones.Modulos.SelectMany(p => p.GetType().Assembly.GetExportedTypes()))
                if (tipo.IsSubclassOf(typeof(DbContext)) && !tipo.IsAbstract)
                    p_servicios.AddScoped(tipo);
        }
    }
}
