/*
 * EF Core context exposing the comments table; Program binds it to SQLite and creates its schema
 * at startup.
 */
using GALREVAN.Communication.Entities;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.Communication.DB
{
    public class CommunicationDbContext : DbContext
    {
        public CommunicationDbContext(DbContextOptions<CommunicationDbContext> options) : base(options)
        {
        }

        public DbSet<CommentEntity> Comments { get; set; }
    }
}
