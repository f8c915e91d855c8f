using System.IO;
using System.Linq;
using System.Xml.Linq;
using DBCustomAction;
using PriroRo.Organizer.ServiceLibrary;
using Xunit;

namespace EnterpriseService.Tests
{
    /// <summary>
    /// The installer's scripts: found by the names it asks for, split into batches on GO, and
    /// creating every table and column that the service's two models map.
    /// </summary>
    public class InstallerScriptTests
    {
        private static string Script(string name)
        {
            var assembly = typeof(VbDeployInstaller).Assembly;
            using (var stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + name))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void ScriptSplitsIntoBatchesOnGoLinesOnly()
        {
            var batches = VbDeployInstaller.SplitBatches("CREATE TABLE [Categories] ([ID] int)\nGO\nINSERT INTO [Categories] VALUES (1) -- REGION\ngo\nSELECT 1\n")
                .Where(b => b.Trim().Length > 0).Select(b => b.Trim()).ToArray();

            Assert.Equal(new[] { "CREATE TABLE [Categories] ([ID] int)", "INSERT INTO [Categories] VALUES (1) -- REGION", "SELECT 1" }, batches);
        }

        [Fact]
        public void SchemaScriptCreatesEveryTableAndColumnOfBothModels()
        {
            var script = Script("SQL.txt");
            Assert.NotEmpty(Script("SQLUpgrade.txt"));
            var ssdl = XDocument.Load("PriroRoDBModel.SQLEXPR.ssdl");
            XDocument serverSsdl;
            using (var stream = typeof(ServerDBContainer).Assembly.GetManifestResourceStream("ServerDB.ssdl"))
                serverSsdl = XDocument.Load(stream);

            foreach (var table in ssdl.Root.Elements().Concat(serverSsdl.Root.Elements()).Where(e => e.Name.LocalName == "EntityType"))
            {
                var create = VbDeployInstaller.SplitBatches(script).Single(b => b.Contains("CREATE TABLE [dbo].[" + table.Attribute("Name").Value + "]"));
                foreach (var column in table.Elements().Where(e => e.Name.LocalName == "Property"))
                    Assert.Contains("[" + column.Attribute("Name").Value + "] ", create);
            }
        }
    }
}
