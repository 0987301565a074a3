/*
 * Tests of the public collectors, door handing, the job-code lookup, option tags, shared-parameter
 * creation and the Pipeline exports, each run on the example house model. ExampleModel resets the
 * test database, runs the conditions script into it and only then opens the model, so the
 * collectors read the example's conditions. Settings.Default and EasyData.StrConnection are static
 * and shared by every test, so a test that depends on them sets them itself. Temporary files and
 * folders get random names so tests never share output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using ClosedXML.Excel;
using QuaveVex.Revit.XRAY;
using QuaveVex.Revit.XRAY.API.Models;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.DataAccess;
using QuaveVex.Revit.XRAY.DataAccess.Tools;
using QuaveVex.Revit.XRAY.PipelineAPI.DataAccess.Tools;
using Xunit;
using ApiCollector = QuaveVex.Revit.XRAY.API.ScanningEngine.ElementCollector;
using Engine = QuaveVex.Revit.XRAY.ScanningEngine.ElementCollector;
using PipelineApi = QuaveVex.Revit.XRAY.PipelineAPI.Pipeline;
using Settings = QuaveVex.Revit.XRAY.Properties.Settings;

namespace XRAY.Tests
{
    /// <summary>
    /// The public API, door handing and the Pipeline export on the example's model (examples/house.json) with the
    /// example's conditions (examples/conditions.sql).
    /// </summary>
    public class ApiTests
    {
        /// <summary>
        /// The order matters: TestDb.Create runs before the script, so the script's rows go into
        /// the fresh database that EasyData.StrConnection names at that moment, and the model is
        /// opened after that.
        /// </summary>
        static Document ExampleModel()
        {
            TestDb.Create();
            using (var cn = new SQLiteConnection(EasyData.StrConnection))
            using (var cmd = new SQLiteCommand(File.ReadAllText("conditions.sql"), cn))
            {
                cn.Open();
                cmd.ExecuteNonQuery();
            }
            return new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile("house.json");
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so every call returns a new name.
        /// Only the path is built here; no file is created.
        /// </summary>
        static string TempFile(string extension) => Path.Combine(Path.GetTempPath(), "xray-" + Guid.NewGuid().ToString("N") + extension);

        [Fact]
        public void PipelineXmlHoldsTheProductsTheConditionsImply()
        {
            Document doc = ExampleModel();
            var stream = new MemoryStream();
            new ApiCollector().Collect_AsBIMPipelineXML(doc, stream, ApiCollector.OptionSupport.revitDesignOptions, false);

            XNamespace ns = "urn:Pipeline-PlusMinus.xsd";
            // If the writer put a byte-order mark at the start, UTF8.GetString keeps it as U+FEFF,
            // and XElement.Parse would reject that leading character.
            XElement xml = XElement.Parse(System.Text.Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));
            Assert.Equal("H1001", xml.Element(ns + "housecode").Value);
            // ToDictionary throws on a repeated name, so this line also checks that each product
            // appears only once.
            var quantities = xml.Descendants(ns + "product").ToDictionary(p => (string)p.Attribute("name"), p => p.Element(ns + "product_qnt").Value);
            var expected = new Dictionary<string, string> { ["EXT-WALL"] = "35", ["INT-WALL"] = "135", ["GWB"] = "970", ["DOOR-L"] = "1", ["DOOR-R"] = "1", ["SLAB"] = "300" };
            // Both sides are sorted by key, so the result does not depend on the order of the
            // product elements. KeyValuePair equality compares both key and value.
            Assert.Equal(expected.OrderBy(k => k.Key), quantities.OrderBy(k => k.Key));
        }

        [Fact]
        public void AsBuiltXmlAndItsWorkbookHoldTheSummedProducts()
        {
            Document doc = ExampleModel();
            string xmlPath = TempFile(".xml");
            // The stream is disposed at the end of the using statement, before XElement.Load opens
            // the same file.
            using (FileStream stream = File.Create(xmlPath))
                new ApiCollector().Collect_AsBuilt_AsXML(doc, stream, ApiCollector.OptionSupport.revitDesignOptions, "Plan A");

            XNamespace ns = "urn:Pipeline-AsBuiltHouse.xsd";
            XElement configuration = XElement.Load(xmlPath).Element(ns + "configuration");
            Assert.Equal("Plan A", (string)configuration.Attribute("name"));
            Assert.Equal("970", configuration.Descendants(ns + "product").Single(p => (string)p.Attribute("name") == "GWB").Element(ns + "product_qnt").Value);

            // The collector is expected to write the workbook beside the XML, with the same name
            // and an .xls extension.
            using (var workbook = new XLWorkbook(File.OpenRead(Path.ChangeExtension(xmlPath, ".xls"))))
            {
                IXLWorksheet sheet = workbook.Worksheets.First();
                // Columns are found by their header text in row 1. IndexOf is zero-based and
                // ClosedXML cells are one-based, which is why 1 is added below.
                List<string> headers = sheet.Row(1).CellsUsed().Select(c => c.GetString()).ToList();
                // RowsUsed includes the header row, but its Name cell holds "Name" and not "GWB",
                // so Single still finds only the product row.
                IXLRow gwb = sheet.RowsUsed().Single(r => r.Cell(headers.IndexOf("Name") + 1).GetString() == "GWB");
                Assert.Equal("970", gwb.Cell(headers.IndexOf("Quantity") + 1).GetString());
            }
        }

        [Fact]
        public void DoorHandingWritesTheSwingAliasValues()
        {
            Document doc = ExampleModel();
            QuaveVex.Revit.XRAY.Helpers.Utils.UpdateHanding(doc);
            // Door 1100 is flipped by hand only (left); door 1101 by hand and facing (right).
            Assert.Equal("L", doc.GetElement(new ElementId(1100)).LookupParameter("Handing").AsString());
            Assert.Equal("R", doc.GetElement(new ElementId(1101)).LookupParameter("Handing").AsString());
        }

        [Fact]
        public void JobCodeIsTheLinkedJobsNumberElseTheJobCodeParameter()
        {
            Document doc = ExampleModel();
            // Writes an asset entity and the "Pipeline Job Code" parameter inside one transaction.
            // The second call's SetEntity replaces the first entity of the same schema on
            // ProjectInformation, so each assert sees only the latest link.
            void Link(string type, string code)
            {
                using (var t = new Transaction(doc, "Link"))
                {
                    t.Start();
                    Schema schema = MySchemas.PipelineAssetSchema();
                    var entity = new Entity(schema);
                    entity.Set(schema.GetField("PipelineAssetType"), type);
                    entity.Set(schema.GetField("PipelineAssetCode"), code);
                    doc.ProjectInformation.SetEntity(entity);
                    doc.ProjectInformation.LookupParameter("Pipeline Job Code").Set("J-77");
                    t.Commit();
                }
            }
            // A linked house's plan number is no job code.
            Link("House", "H-2150");
            // With a House link the lookup falls back to the parameter, J-77.
            Assert.Equal("J-77", QuaveVex.Revit.XRAY.API.Utils.getJobCodeFromProject(doc));
            Link("Job", "J-3001");
            // With a Job link the entity's code, J-3001, wins over the parameter, which still
            // holds J-77.
            Assert.Equal("J-3001", QuaveVex.Revit.XRAY.API.Utils.getJobCodeFromProject(doc));
        }

        [Theory]
        [InlineData("Slab & Porch (2 car)", true, "Slab & Porch", "2 car")]
        [InlineData("Loft <\"A\">", false, "Loft <\"A\">", "Loft <\"A\">")]
        public void OptionTagKeepsMarkupCharactersOfTheOptionName(string name, bool ch, string code, string condition)
        {
            // getOptionCodeString returns an opening tag with no close, so "</option>" is added.
            // Parsing it proves that &, < and " in the name were escaped. Example: "Slab & Porch
            // (2 car)" with true gives code "Slab & Porch" and condition "2 car"; with false, both
            // attributes hold the whole name.
            XElement option = XElement.Parse(QuaveVex.Revit.XRAY.Helpers.ProductXML.getOptionCodeString(name, ch) + "</option>");
            Assert.Equal(code, (string)option.Attribute("code"));
            Assert.Equal(condition, (string)option.Attribute("condition"));
        }

        [Fact]
        public void ProjectParametersFromNewSharedParametersShareTheirGroup()
        {
            var app = new Autodesk.Revit.ApplicationServices.Application { SharedParametersFilename = "shared.txt" };
            Document doc = new Autodesk.Revit.UI.UIApplication(app).OpenAndActivateDocument("house.json").Document;
            foreach (string name in new[] { "Lot", "Elevation" })
                QuaveVex.Revit.XRAY.Helpers.Utils.ParameterCreation.RawCreateProjectParameterFromNewSharedParameter(
                    app, "XRAY", name, SpecTypeId.String.Text, true, new CategorySet(), BuiltInParameterGroup.INVALID, true);
            // ParameterBindings is enumerated through Cast<object> because it is a non-generic
            // map. Two names were created, so two bindings are expected.
            Assert.Equal(2, doc.ParameterBindings.Cast<object>().Count());
        }

        /// <summary>
        /// Builds the scan the way the export does: CollectConditionedData is set first, every
        /// component row in the database is collected, and SumProducts runs once at the end.
        /// </summary>
        static Engine ScanAsTheExportDoes(Document doc)
        {
            var engine = new Engine { CollectConditionedData = true };
            foreach (DataRow row in ComponentsManager.GetComponents().Rows)
                engine.CollectTheConditionedData(new Component(row), doc);
            engine.SumProducts(ref doc);
            return engine;
        }

        [Fact]
        public void ExportGenerateWritesTheHouseXmlFile()
        {
            Document doc = ExampleModel();
            string folder = Path.Combine(Path.GetTempPath(), "xray-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Only the file name part of fileName is joined to the folder, so the test passes
            // whether ToXML reports a full path or a bare name.
            Assert.True(ScanAsTheExportDoes(doc).ToXML(folder, "", out string fileName, ref doc));

            XNamespace ns = "urn:Pipeline-PlusMinus.xsd";
            XElement option = XElement.Load(Path.Combine(folder, Path.GetFileName(fileName))).Element(ns + "option");
            Assert.Equal("default", (string)option.Attribute("code"));
            Assert.Equal("35", option.Descendants(ns + "product").Single(p => (string)p.Attribute("name") == "EXT-WALL").Element(ns + "product_qnt").Value);
        }

        [Fact]
        public void ExportGenerateAfterABaseExportKeepsTheMainModelOption()
        {
            Document doc = ExampleModel();
            string folder = Path.Combine(Path.GetTempPath(), "xray-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Engine engine = ScanAsTheExportDoes(doc);
            // BaseToXML runs first on the same engine. The next assert checks that ToXML still
            // writes the main model option, "default".
            Assert.True(engine.BaseToXML(folder, "", out _, ref doc));
            Assert.True(engine.ToXML(folder, "", out string fileName, ref doc));

            XNamespace ns = "urn:Pipeline-PlusMinus.xsd";
            Assert.Equal("default", (string)XElement.Load(Path.Combine(folder, Path.GetFileName(fileName))).Element(ns + "option").Attribute("code"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AsBuiltExportUploadsOrWritesTheBatchDatabase(bool autoUpload)
        {
            Document doc = ExampleModel();
            // Links the model to house asset 101; GetBIMImportFiles("101") below reads that
            // house's files from the service.
            using (var t = new Transaction(doc, "Link"))
            {
                t.Start();
                Schema schema = MySchemas.PipelineAssetSchema();
                var entity = new Entity(schema);
                entity.Set(schema.GetField("PipelineAssetType"), "House");
                entity.Set(schema.GetField("PipelineAssetID"), 101);
                entity.Set(schema.GetField("PipelineAssetCode"), "H-2150");
                entity.Set(schema.GetField("PipelineAssetName"), "The Aspen");
                new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ProjectInformation).FirstElement().SetEntity(entity);
                t.Commit();
            }
            var cfg = new Configuration("Plan A", new List<OptionInformation> { new OptionInformation("BASE", "Base") }, "", "A");

            // Settings.Default is static, so each theory case sets the flag itself.
            Settings.Default.AutoUploadPipeline = autoUpload;
            // Each case gets a new batch database built from the script. BatchUploadDBDirectory is
            // set to this file's path.
            string batchDb = TempFile(".s3db");
            using (var cn = new SQLiteConnection("Data Source=" + batchDb))
            using (var cmd = new SQLiteCommand(File.ReadAllText("PipelineBatchUpload.sql"), cn))
            {
                cn.Open();
                cmd.ExecuteNonQuery();
            }
            Settings.Default.BatchUploadDBDirectory = batchDb;

            using (TestPipeline.Start())
            {
                Assert.Equal("successful", PipelineApi.AuthenticatePipeline());

                // The as-built export hands its scan on to Pipeline once the site is logged on to.
                using (FileStream stream = File.Create(TempFile(".xml")))
                    new ApiCollector().Collect_AsBuilt_AsXML(doc, stream, ApiCollector.OptionSupport.revitDesignOptions, cfg);

                // Files with no BIMImport are skipped, and the products of all the others are
                // gathered into one list.
                var uploaded = PipelineApi.GetBIMImportFiles("101").Where(f => f.BIMImport != null).SelectMany(f => f.BIMImport.Products).ToList();
                DataTable local = EasyDataPL.FillTable("SELECT * FROM BIMImportProduct");
                // Exactly one side should hold the six products. With upload on they reach the
                // service and the local table stays empty; with it off they stay in the batch
                // database.
                Assert.Equal(autoUpload ? 6 : 0, uploaded.Count);
                Assert.Equal(autoUpload ? 0 : 6, local.Rows.Count);
                if (autoUpload)
                    Assert.Equal(new[] { "1000", "1001", "1002" }, uploaded.Single(p => p.Name == "GWB").ElementIds.Select(e => e.Value).OrderBy(v => v));
                else
                    Assert.Contains(local.Rows.Cast<DataRow>(), r => Convert.ToDecimal(r["BIMImportProduct_Quantity"]) == 970m);
            }
        }
    }
}
