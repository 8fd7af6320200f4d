/*
 * Every derived context opens the same SQLite file from QiUtil.getSqlitePath(), so all tables live
 * in one database.
 */
using Microsoft.EntityFrameworkCore;

namespace RalmeRo.Models.Data.Context
{
    /// <summary>
    /// 所有表共用的 SQLite 文件（首次使用时由种子库复制）
    /// </summary>
    public class BaseContext : DbContext
    {
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite("Data Source=" + QiUtil.getSqlitePath());
        }
    }
}
