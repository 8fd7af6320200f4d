/*
 * Exposes the tbl_chatlog table of ChatLogEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class ChatLogContext : BaseContext
    {
        public DbSet<ChatLogEntity> tbl_chatlog { get; set; }
    }
}
