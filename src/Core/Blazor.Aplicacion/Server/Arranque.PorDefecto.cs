/*
 * Builds the two default option objects used at startup. One is for service injection, with the
 * modules and a database provider chosen from configuration. The other is for middleware
 * configuration. Each builder then calls an adjustment hook with the new object, so a subclass can
 * change it before it is returned.
 */
using Dalrazo.Bd.Servicios.Oracle;
using Dalrazo.Bd.Servicios.Sqlite;
using Dalrazo.Inyecciones.Configuraciones;
using Dalrazo.Inyecciones.Modelos;

namespace Dalrazo.Blazor.Aplicacion.Server
{
    public abstract partial class Arranque
    {
        protected ProveedorDeOpcionesDeInyeccion DameOpcionesDeInyeccionDeServiciosPorDefecto
        (
            IConfiguration p_configuracion, IWebHostEnvironment p_entorno, IEnumerable<IModulo> p_modulos
        )
        {
            var opciones = new ProveedorDeOpcionesDeInyeccion
            {
                Modulos = p_modulos,
                Bd = p_configuracion["Bd"] == "Oracle" ? new ProveedorDeBdOracle() : new ProveedorDeBdSqlite()
            };
            AjustarOpcionesDeInyeccionDeServiciosPorDefecto(opciones, p_configuracion, p_entorno, p_modulos);
            return opciones;
        }
        protected ProveedorDeOpcionesDeConfiguracion DameOpcionesDeConfiguracionDeAplicacionPorDefecto
        (
            IWebHostEnvironment p_entorno, IEnumerable<IModulo> p_modulos
        )
        {
            var opciones = new ProveedorDeOpcionesDeConfiguracion();
            AjustarOpcionesDeConfiguracionDeAplicacionPorDefecto(opciones, p_entorno, p_modulos);
            return opciones;
        }
    }
}
