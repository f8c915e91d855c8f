namespace priroRo.Organizer.OP.DAL.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Diagnostics;
    using System.Linq;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class Initial : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));

        string IMigrationMetadata.Id
        {
            get { return "201506070136121_Initial"; }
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
            CreateTable(
                "dbo.Documents",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        FileName = c.String(nullable: false, maxLength: 50),
                        DateImported = c.DateTime(nullable: false),
                        Data = c.Binary(nullable: false, storeType: "image"),
                        Name = c.String(maxLength: 100),
                        PriroRoID = c.String(maxLength: 100),
                        DateLastUpdated = c.DateTime(nullable: false),
                        Locked = c.String(nullable: false, maxLength: 12, fixedLength: true),
                        FirebaseUpdateRequired = c.Boolean(),
                        FirebaseLastUpdated = c.DateTime(),
                    })
                .PrimaryKey(t => t.ID)
                .Index(t => t.FileName, unique: true)
                .Index(t => t.DateImported)
                .Index(t => t.Name)
                .Index(t => t.DateLastUpdated)
                .Index(t => t.PriroRoID);
            
            CreateTable(
                "dbo.DocumentVersions",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Version = c.Int(nullable: false),
                        DateLastUpdated = c.DateTime(nullable: false),
                        Name = c.String(nullable: false, maxLength: 50),
                        Keywords = c.String(nullable: false, maxLength: 50),
                        Data = c.String(storeType: "ntext"),
                    })
                .PrimaryKey(t => new { t.ID, t.Version })
                .ForeignKey("dbo.Documents", t => t.ID, cascadeDelete: true)
                .Index(t => t.ID);
            
            CreateTable(
                "dbo.Labels",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Color = c.String(nullable: false, maxLength: 10, fixedLength: true),
                        Keyword = c.String(nullable: false, maxLength: 100),
                        LabelGroupID = c.Guid(nullable: false),
                        SortOrder = c.Int(),
                        AutoApply = c.Boolean(nullable: false),
                        AutoApplyWords = c.String(maxLength: 255),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.LabelGroups", t => t.LabelGroupID, cascadeDelete: true)
                .Index(t => t.Keyword)
                .Index(t => t.LabelGroupID);
            
            CreateTable(
                "dbo.LabelGroups",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Name = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Username = c.String(nullable: false, maxLength: 50),
                        Password = c.String(nullable: false, maxLength: 50),
                        Lifetime = c.Int(nullable: false),
                        Readonly = c.Boolean(),
                    })
                .PrimaryKey(t => t.Username);
            
            CreateTable(
                "dbo.Log",
                c => new
                    {
                        ID = c.Long(nullable: false, identity: true),
                        Date = c.DateTime(nullable: false),
                        IP = c.String(nullable: false, maxLength: 50),
                        Username = c.String(nullable: false, maxLength: 50),
                        DocumentID = c.Guid(nullable: false),
                        Action = c.String(nullable: false, maxLength: 50),
                        Info = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.LabelUsers",
                c => new
                    {
                        LabelID = c.Guid(nullable: false),
                        Username = c.String(nullable: false, maxLength: 50),
                    })
                .PrimaryKey(t => new { t.LabelID, t.Username })
                .ForeignKey("dbo.Labels", t => t.LabelID, cascadeDelete: true)
                .ForeignKey("dbo.Users", t => t.Username, cascadeDelete: true)
                .Index(t => t.LabelID)
                .Index(t => t.Username);
            
            CreateTable(
                "dbo.DocumentLabels",
                c => new
                    {
                        DocumentID = c.Guid(nullable: false),
                        LabelID = c.Guid(nullable: false),
                    })
                .PrimaryKey(t => new { t.DocumentID, t.LabelID })
                .ForeignKey("dbo.Documents", t => t.DocumentID, cascadeDelete: true)
                .ForeignKey("dbo.Labels", t => t.LabelID, cascadeDelete: true)
                .Index(t => t.DocumentID)
                .Index(t => t.LabelID);
            
            AddSeedData();
        }

        private void AddSeedData()
        {
            var documentTypeLabelGroup = new LabelGroup()
            {
                ID = Guid.NewGuid(),
                Name = "Document Types"
            };
            AddLabelGroup(documentTypeLabelGroup);

            var label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFD2691E",
                Keyword = "Bill",
                LabelGroupID = documentTypeLabelGroup.ID,
                AutoApply = true,
                AutoApplyWords = "bill"
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFDEB887",
                Keyword = "Receipt",
                LabelGroupID = documentTypeLabelGroup.ID,
                AutoApply = true,
                AutoApplyWords = "receipt"
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFBA55D3",
                Keyword = "Invoice",
                LabelGroupID = documentTypeLabelGroup.ID,
                AutoApply = true,
                AutoApplyWords = "invoice"
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF87CEFA",
                Keyword = "Statement",
                AutoApply = true,
                AutoApplyWords = "statement",
                LabelGroupID = documentTypeLabelGroup.ID
            };
            AddLabel(label);

            var yearLabelGroup = new LabelGroup()
            {
                ID = Guid.NewGuid(),
                Name = "Years"
            };
            AddLabelGroup(yearLabelGroup);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFF6347",
                Keyword = "2014",
                AutoApply = true,
                AutoApplyWords = "2014",
                LabelGroupID = yearLabelGroup.ID
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFEE82EE",
                Keyword = "2015",
                AutoApply = true,
                AutoApplyWords = "2015",
                LabelGroupID = yearLabelGroup.ID
            };
            AddLabel(label);


            var billTypeLabelGroup = new LabelGroup()
            {
                ID = Guid.NewGuid(),
                Name = "Bills"
            };
            AddLabelGroup(billTypeLabelGroup);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFCD5C5C",
                Keyword = "Electric",
                LabelGroupID = billTypeLabelGroup.ID
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF000000",
                Keyword = "Gas",
                LabelGroupID = billTypeLabelGroup.ID
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF6B8E23",
                Keyword = "Phone",
                LabelGroupID = billTypeLabelGroup.ID
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF0000FF",
                Keyword = "Water",
                LabelGroupID = billTypeLabelGroup.ID
            };
            AddLabel(label);

            var monthsLabelGroup = new LabelGroup()
            {
                ID = Guid.NewGuid(),
                Name = "Months"
            };
            AddLabelGroup(monthsLabelGroup);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF696969",
                Keyword = "January",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 1
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF8B0000",
                Keyword = "February",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 2
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF9932CC",
                Keyword = "March",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 3
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFF1493",
                Keyword = "April",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 4
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF7FFFD4",
                Keyword = "May",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 5
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFFD700",
                Keyword = "June",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 6
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFF0000",
                Keyword = "July",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 7
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF006400",
                Keyword = "August",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 8
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFDC143C",
                Keyword = "September",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 9
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF4B0082",
                Keyword = "October",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 10
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FFFF4500",
                Keyword = "November",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 11
            };
            AddLabel(label);

            label = new Label()
            {
                ID = Guid.NewGuid(),
                Color = "#FF1E90FF",
                Keyword = "December",
                LabelGroupID = monthsLabelGroup.ID,
                SortOrder = 12
            };
            AddLabel(label);
        }

        private void AddLabelGroup(LabelGroup labelGroup)
        {
            Sql(String.Format("INSERT INTO [LabelGroups] ([ID],[Name]) " +
                              "VALUES ('{0}','{1}')",
                              labelGroup.ID.ToString("D"),
                              EscapeSqlLiteral(labelGroup.Name)
                              ));
        }

        private void AddLabel(Label label)
        {
            var sql = String.Format("INSERT INTO [Labels] ([ID],[Color],[Keyword],[LabelGroupID],[SortOrder],[AutoApply],[AutoApplyWords]) " +
                              "VALUES ('{0}','{1}','{2}','{3}',{4}, {5}, {6})",
                              label.ID.ToString("D"),
                              EscapeSqlLiteral(label.Color),
                              EscapeSqlLiteral(label.Keyword),
                              label.LabelGroupID.ToString("D"),
                              !label.SortOrder.HasValue ? "NULL" : label.SortOrder.ToString(),
                              label.AutoApply ? "1" : "0",
                              String.IsNullOrEmpty(label.AutoApplyWords) ? "NULL" : "'" + EscapeSqlLiteral(label.AutoApplyWords) + "'"
                              );
            Trace.WriteLine(sql);
            Sql(sql);
        }

        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.DocumentLabels", "LabelID", "dbo.Labels");
            DropForeignKey("dbo.DocumentLabels", "DocumentID", "dbo.Documents");
            DropForeignKey("dbo.LabelUsers", "Username", "dbo.Users");
            DropForeignKey("dbo.LabelUsers", "LabelID", "dbo.Labels");
            DropForeignKey("dbo.Labels", "LabelGroupID", "dbo.LabelGroups");
            DropForeignKey("dbo.DocumentVersions", "ID", "dbo.Documents");
            DropIndex("dbo.DocumentLabels", new[] { "LabelID" });
            DropIndex("dbo.DocumentLabels", new[] { "DocumentID" });
            DropIndex("dbo.LabelUsers", new[] { "Username" });
            DropIndex("dbo.LabelUsers", new[] { "LabelID" });
            DropIndex("dbo.Labels", new[] { "LabelGroupID" });
            DropIndex("dbo.Labels", new[] { "Keyword" });
            DropIndex("dbo.DocumentVersions", new[] { "ID" });
            DropIndex("dbo.Documents", new[] { "PriroRoID" });
            DropIndex("dbo.Documents", new[] { "DateLastUpdated" });
            DropIndex("dbo.Documents", new[] { "Name" });
            DropIndex("dbo.Documents", new[] { "DateImported" });
            DropIndex("dbo.Documents", new[] { "FileName" });
            DropTable("dbo.DocumentLabels");
            DropTable("dbo.LabelUsers");
            DropTable("dbo.Log");
            DropTable("dbo.Users");
            DropTable("dbo.LabelGroups");
            DropTable("dbo.Labels");
            DropTable("dbo.DocumentVersions");
            DropTable("dbo.Documents");
        }
    }
}
