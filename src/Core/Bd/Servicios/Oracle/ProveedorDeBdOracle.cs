/*
 * Oracle implementation of IProveedorDeBd: it creates OracleConnection objects and configures EF
 * Core with UseOracle over the given connection, returning the builder for chaining.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Oracle.ManagedDataAccess.Client;

namespace Dalrazo.Bd.Servicios.Oracle
{
    /// <summary>
    ///     Proveedor de bases de datos Oracle.
    /// </summary>
    public class ProveedorDeBdOracle : IProveedorDeBd
    {
        public DbConnection CreaConexion(string p_cadenaDeConexion) => new OracleConnection(p_cadenaDeConexion);
        public DbContextOptionsBuilder ConfiguraEF(DbContextOptionsBuilder p_constructor, DbConnection p_conexion)
            => p_constructor.UseOracle(p_conexion);
    }
}
