/*
 * Abstracts one database engine: it creates a connection from a string and points an EF Core
 * options builder at that connection.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace Dalrazo.Bd.Servicios
{
    /// <summary>
    ///     Proveedor de base de datos.
    /// </summary>
    public interface IProveedorDeBd
    {
        DbConnection CreaConexion(string p_cadenaDeConexion);
        DbContextOptionsBuilder ConfiguraEF(DbContextOptionsBuilder p_constructor, DbConnection p_conexion);
    }
}
