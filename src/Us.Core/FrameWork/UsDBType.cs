/*
 * Database kinds that the system-info helpers take, such as PostgreSQL in the demo.
 */
namespace Us.Core.FrameWork
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum UsDBType
    {
        Access,
        MsSQLServer,
        MySQL,
        Oracle,
        PostgreSQL,
        SQLite,
        Kingbase,
        HighGo,
        DM,
        Odbc
    }
}
