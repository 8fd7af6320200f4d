/*
 * Exposes the tbl_message table of FastMessageEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class FastMessageContext : BaseContext
    {
        public DbSet<FastMessageEntity> tbl_message { get; set; }
    }
}
