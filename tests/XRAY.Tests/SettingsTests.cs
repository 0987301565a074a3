using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using QuaveVex.Revit.XRAY.Helpers;
using Xunit;
using PipelineApi = QuaveVex.Revit.XRAY.PipelineAPI.Pipeline;
using Settings = QuaveVex.Revit.XRAY.Properties.Settings;
using Unit = QuaveVex.Revit.XRAY.Business.Unit;

namespace XRAY.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void UnitsFileTakesNewAndEditedUnits()
        {
            // A copy of the units file shipped beside the add-in.
            string path = Path.GetTempFileName();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Units.xml"), path, true);
            // XmlPath is static, so it is swapped for the copy and restored in finally, leaving
            // the shipped path in place for other tests.
            string shipped = Unit.XmlPath;
            Unit.XmlPath = path;
            try
            {
                new Unit().Create(new Unit { Format = "metric", Name = "M2" });
                // Save replaces the second unit with the first, so SF becomes SY.
                new Unit().Save(new Unit { Format = "imperial", Name = "SY" }, new Unit { Format = "imperial", Name = "SF" });

                Unitcollection units;
                // The file is read with a plain XmlSerializer rather than through Unit's own
                // loading.
                using (var reader = new FileStream(path, FileMode.Open))
                    units = (Unitcollection)new XmlSerializer(typeof(Unitcollection)).Deserialize(reader);
                // The entries are sorted, so file order is not checked; the expected set assumes
                // the shipped file holds CF, EA, LF and SF.
                Assert.Equal(new[] { "imperial CF", "imperial EA", "imperial LF", "imperial SY", "metric M2" },
                             units.units.Select(u => u.Format + " " + u.Value).OrderBy(s => s));
            }
            finally
            {
                Unit.XmlPath = shipped;
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData("xray-demo", "successful")]
        [InlineData("wrong", "InvalidUser")]
        public void PipelineLogonOfTheSettingsWindow(string password, string expected)
        {
            using (TestPipeline.Start(password))
            {
                Assert.Equal(expected, PipelineApi.AuthenticatePipeline());
            }
        }
    }
}
