/*
 * Mutable settings carried through service registration, filled partly in code and partly by
 * configuration binding.
 */
using Dalrazo.Bd.Servicios;
using Dalrazo.Inyecciones.Modelos;

namespace Dalrazo.Inyecciones.Configuraciones
{
    /// <summary>
    ///     Opciones del proceso de inyección de dependencias.
    /// </summary>
    public class ProveedorDeOpcionesDeInyeccion
    {
        public IEnumerable<IModulo> Modulos { get; set; }
        public IProveedorDeBd Bd { get; set; }
        /// <summary>
        /// By default, an in-memory SQLite database is used. It exists only while its connection
        /// stays open.
        /// </summary>
        public string CadenaDeConexion { get; set; } = "Data Source=:memory:";
        public string[] OrigenesPermitidos { get; set; } = [];
        public List<Type> Filtros { get; } = [];
        public List<ServiceDescriptor> Impresiones { get; } = [];
        public List<ServiceDescriptor> Servicios { get; } = [];
    }
}
