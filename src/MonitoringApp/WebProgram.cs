/*
 * Builds the MVC host with the default controller route. Before serving, it makes sure the SQLite
 * database file exists in the working folder and seeds one light row when the schema is new.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MonitoringApp.Entities;

namespace MonitoringApp
{
    /// <summary>
    /// Starts the web light panel; the database is made in the working folder with one light.
    /// </summary>
    public class WebProgram
    {
        public static void Main(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.AddControllersWithViews();
            var app = builder.Build();

            var options = new DbContextOptionsBuilder<ConnectionToDB>().UseSqlite("Data Source=MononitoringAppDBHighQuality.db").Options;
            using (var context = new ConnectionToDB(options))
            {
                // EnsureCreated returns true only when it has just created the schema, so
                // restarting on an existing file adds no second light.
                if (context.Database.EnsureCreated())
                {
                    context.LightStatuses.Add(new LightStatus());
                    context.SaveChanges();
                }
            }

            app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
            app.Run();
        }
    }
}
