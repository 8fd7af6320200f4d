/*
 * Exposes the tbl_chatpage table of ChatPageEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class ChatPageContext : BaseContext
    {
        public DbSet<ChatPageEntity> tbl_chatpage { get; set; }
    }
}
