/*
 * Exposes the tbl_chatcache table of ChatCacheEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class ChatCacheContext : BaseContext
    {
        public DbSet<ChatCacheEntity> tbl_chatcache { get; set; }
    }
}
