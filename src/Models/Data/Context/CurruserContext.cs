/*
 * Exposes the tbl_curruser table of CurruserEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class CurruserContext : BaseContext
    {
        public DbSet<CurruserEntity> tbl_curruser { get; set; }
    }
}
