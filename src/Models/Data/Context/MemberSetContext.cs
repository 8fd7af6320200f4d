/*
 * Exposes the tbl_memberset table of MemberSetEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class MemberSetContext : BaseContext
    {
        public DbSet<MemberSetEntity> tbl_memberset { get; set; }
    }
}
