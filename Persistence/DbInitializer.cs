using System.IO;
using Microsoft.EntityFrameworkCore;

namespace Persistence
{
    /// <summary>
    /// Creates the schema on first start: the tables from the model, then the views and functions
    /// of Schema.sql.
    /// </summary>
    public static class DbInitializer
    {
        public static void Initialize(DataContext context)
        {
            if (!context.Database.EnsureCreated()) return;

            using var stream = typeof(DbInitializer).Assembly.GetManifestResourceStream("Persistence.Schema.sql");
            using var reader = new StreamReader(stream);
            context.Database.ExecuteSqlRaw(reader.ReadToEnd());
        }
    }
}
