/*
 * Exposes the tbl_chatset table of ChatsetEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class ChatsetContext : BaseContext
    {
        public DbSet<ChatsetEntity> tbl_chatset { get; set; }
    }
}
