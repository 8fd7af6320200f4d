/*
 * Exposes the tbl_chatgroup table of ChatgroupEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class ChatgroupContext : BaseContext
    {
        public DbSet<ChatgroupEntity> tbl_chatgroup { get; set; }
    }
}
