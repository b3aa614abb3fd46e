/*
 * SQLite implementation of IProveedorDeBd. It passes the connection object rather than its string,
 * so EF uses the same scoped connection the container hands out.
 */
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Dalrazo.Bd.Servicios.Sqlite
{
    /// <summary>
    ///     Proveedor de bases de datos Sqlite.
    /// </summary>
    public class ProveedorDeBdSqlite : IProveedorDeBd
    {
        public DbConnection CreaConexion(string p_cadenaDeConexion) => new SqliteConnection(p_cadenaDeConexion);
        public DbContextOptionsBuilder ConfiguraEF(DbContextOptionsBuilder p_constructor, DbConnection p_conexion)
            => p_constructor.UseSqlite(p_conexion);
    }
}
