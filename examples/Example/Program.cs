using System;
using System.IO;
using Autodesk.Revit.DB;
using QuaveVex.Revit.XRAY.API;
using ApiCollector = QuaveVex.Revit.XRAY.API.ScanningEngine.ElementCollector;

// Does Revit's part for the add-in's public API: opens a model (through the Revit stand-in), points the add-in at a
// database and writes the Pipeline XML and the as-built XML (with its .xls) of the model.
// Usage: Example <model.json> <database.s3db> <output folder>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("Usage: Example <model.json> <database.s3db> <output folder>");
            return 2;
        }
        Document doc = new Autodesk.Revit.ApplicationServices.Application().OpenDocumentFile(args[0]);
        Utils.setDatabasePath(Path.GetFullPath(args[1]));
        Directory.CreateDirectory(args[2]);

        string pipelineXml = Path.GetFullPath(Path.Combine(args[2], "pipeline.xml"));
        using (FileStream stream = File.Create(pipelineXml))
            new ApiCollector().Collect_AsBIMPipelineXML(doc, stream, ApiCollector.OptionSupport.revitDesignOptions, false);
        Console.WriteLine("Wrote " + pipelineXml);

        string asBuiltXml = Path.GetFullPath(Path.Combine(args[2], "asbuilt.xml"));
        using (FileStream stream = File.Create(asBuiltXml))
            new ApiCollector().Collect_AsBuilt_AsXML(doc, stream, ApiCollector.OptionSupport.revitDesignOptions, "Example");
        Console.WriteLine("Wrote " + asBuiltXml + " and " + Path.ChangeExtension(asBuiltXml, ".xls"));
        return 0;
    }
}
