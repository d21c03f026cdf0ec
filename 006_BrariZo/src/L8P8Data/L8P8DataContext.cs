using L8P8Data.Models;
using Microsoft.EntityFrameworkCore;
using Constants = BrariZo.Utils.Constants;

namespace L8P8Data;

/// <summary>
/// The import queue's SQLite database, kept under the app-data folder so an interrupted import
/// is still known after a restart. The database is created on first use.
/// </summary>
public class L8P8DataContext : DbContext
{
    public const string DATABASE_FILE = "L8P8Data.db";

    public DbSet<QueuedFile> QueuedFiles { get; set; }
    public DbSet<QueuedFolder> QueuedFolders { get; set; }

    public L8P8DataContext()
    {
        Database.EnsureCreated();
    }

    public L8P8DataContext(DbContextOptions<L8P8DataContext> options) : base(options)
    {
        Database.EnsureCreated();
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        if (optionsBuilder.IsConfigured) return;

        optionsBuilder.UseSqlite($"Data Source={Path.Combine(Constants.LOCAL_APP_DATA_PATH, DATABASE_FILE)}");
    }
}
