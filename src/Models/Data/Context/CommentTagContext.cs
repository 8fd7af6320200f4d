/*
 * Exposes the tbl_tag table of CommentTagEntity rows in the shared database.
 */
using Microsoft.EntityFrameworkCore;
using RalmeRo.Models.Data.Entity;

namespace RalmeRo.Models.Data.Context
{
    public class CommentTagContext : BaseContext
    {
        public DbSet<CommentTagEntity> tbl_tag { get; set; }
    }
}
