/*
 * Supplies database connections, with separate calls for reading and for writing.
 */
using System.Data;

namespace Oracle.Bridge.Data
{
    public interface IDbFactory
    {
        IDbConnection CreateReadDb();

        IDbConnection CreateWriteDb();
    }
}
