namespace priroRo.Organizer.OP.DAL.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class UseEnums : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UseEnums));

        string IMigrationMetadata.Id
        {
            get { return "201506071416543_UseEnums"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Up()
        {
            AlterColumn("dbo.Log", "ObjectType", c => c.Byte(nullable: false));
            AlterColumn("dbo.Log", "Action", c => c.Byte(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Log", "Action", c => c.String(nullable: false, maxLength: 50));
            AlterColumn("dbo.Log", "ObjectType", c => c.String(nullable: false, maxLength: 50));
        }
    }
}
