/*
 * Exposes the tbl_comment table of CommentEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class CommentContext : BaseContext
    {
        public DbSet<CommentEntity> tbl_comment { get; set; }
    }
}
