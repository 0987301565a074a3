using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.API.Models;
using QuaveVex.Revit.XRAY.Business;
using QuaveVex.Revit.XRAY.ScanningEngine;
using Xunit;
using PipelineApi = QuaveVex.Revit.XRAY.PipelineAPI.Pipeline;
using Settings = QuaveVex.Revit.XRAY.Properties.Settings;

namespace XRAY.Tests
{
    public class PipelineHouseMatFileTests
    {
        [Fact]
        public void ImportSentFromExportComesBackInTheHouseMaterialFiles()
        {
            // Disposing the server at the end of this block stops the site, and the last assertion
            // relies on that.
            using (TestPipeline.Start())
            {
                Assert.Equal("successful", PipelineApi.AuthenticatePipeline());

                // Two elements of one condition, summed into one product as the Export preview does.
                var ec = new ElementCollector();
                foreach (string id in new[] { "311", "312" })
                    ec.Products.Add(new Product { Name = "KM-1", Desc = "Drywall", Category = "Walls", Quantity = "2.5", Unit = "SF", UniqueId = id, ParameterValue = "Level 1", ProductCondition = new Condition { Id = 1 } });
                Document doc = null;
                // A null document is passed by reference, and the test expects summing to work
                // without a model.
                ec.SumProducts(ref doc);

                var cfg = new Configuration { options = new List<OptionInformation>() };
                Assert.True(PipelineApi.CreateBIMImportToPipeline(ec, "House", "The Aspen", "H-2150", 101, cfg, "PlusMinus"));

                // The string "101" used here is the same value passed as the int 101 on create, so
                // the lookup finds that import.
                var product = PipelineApi.GetBIMImportFiles("101").Single().BIMImport.Products.Single();
                // Each element gave 2.5, so the summed product carries 5.
                Assert.Equal(5m, product.Quantity);
                Assert.Equal("Level 1", product.Level);
                Assert.Equal(new[] { "311", "312" }, product.ElementIds.Select(e => e.Value));
            }
            // With no answer from the site the view lists one placeholder entry.
            Assert.Equal("Pipeline timed out", PipelineApi.GetBIMImportFiles("101").Single().FileName);
        }
    }
}
