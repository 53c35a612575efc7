/*
 * Entity Framework Core context with three tables: logins, registered users and light states. It
 * runs on whatever options the caller passes in, such as the SQLite options WebProgram builds.
 */
using Microsoft.EntityFrameworkCore;
using MonitoringApp.Models;

namespace MonitoringApp.Entities
{
    public class ConnectionToDB : DbContext
    {
        public ConnectionToDB(DbContextOptions<ConnectionToDB> options) : base(options)
        {
        }

        public DbSet<Users> Users { get; set; }
        public DbSet<RegisterUser> RegisterUsers { get; set; }
        public DbSet<LightStatus> LightStatuses { get; set; }
    }
}
