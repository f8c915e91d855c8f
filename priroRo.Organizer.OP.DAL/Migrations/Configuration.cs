/*
 * Configures Entity Framework migrations for priroRoOrganizerContext; seeding adds no data.
 */
namespace priroRo.Organizer.OP.DAL.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    
    internal sealed class Configuration : DbMigrationsConfiguration<priroRoOrganizerContext>
    {
        public Configuration()
        {
            // With this off, schema changes apply only through explicit migration classes.
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(priroRoOrganizerContext context)
        {
        }
    }
}
