// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices.Application): Revit is the host program and is not on these
// machines. OpenDocumentFile reads a small JSON model file (format in the README) into an in-memory Document.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        readonly Dictionary<string, DefinitionFile> sharedParameterFiles = new Dictionary<string, DefinitionFile>();

        internal UI.UIDocument activeUIDocument;
        internal readonly Dictionary<UI.DockablePaneId, UI.DockablePane> panes = new Dictionary<UI.DockablePaneId, UI.DockablePane>();

        public Application() { }
        public string SharedParametersFilename { get; set; } = "";
        public Creation.Application Create { get; } = new Creation.Application();

        /// <summary>
        /// In this stub OpenSharedParameterFile never reads or writes the disk. Each file name maps
        /// to one empty in-memory DefinitionFile, kept for the life of this Application. Revit
        /// instead parses the shared parameter file found at that path.
        /// </summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename)) return null;
            if (!sharedParameterFiles.TryGetValue(SharedParametersFilename, out var f))
                sharedParameterFiles[SharedParametersFilename] = f = new DefinitionFile();
            return f;
        }

        public Document OpenDocumentFile(string modelPath)
        {
            if (!File.Exists(modelPath))
                throw new FileNotFoundException("The model file " + modelPath + " does not exist.");
            return ModelFile.Read(this, Path.GetFullPath(modelPath));
        }
    }

    // Reads the JSON model file. Lengths, areas and volumes are in Revit's internal units (feet, square feet, cubic feet).
    internal static class ModelFile
    {
        // The category of the classes that always have one, so the model file may leave it out for them.
        static readonly Dictionary<string, BuiltInCategory> classCategory = new Dictionary<string, BuiltInCategory>
        {
            { "ProjectInfo", BuiltInCategory.OST_ProjectInformation }, { "Level", BuiltInCategory.OST_Levels }, { "Material", BuiltInCategory.OST_Materials },
            { "DesignOption", BuiltInCategory.OST_DesignOptions }, { "Wall", BuiltInCategory.OST_Walls }, { "Room", BuiltInCategory.OST_Rooms },
            { "Space", BuiltInCategory.OST_MEPSpaces }, { "RevitLinkType", BuiltInCategory.OST_RvtLinks }, { "RevitLinkInstance", BuiltInCategory.OST_RvtLinks },
        };
        static readonly Dictionary<string, Type> classes = typeof(Element).Assembly.GetTypes()
            .Where(t => typeof(Element).IsAssignableFrom(t) && !t.IsAbstract).ToDictionary(t => t.Name);

        internal static Document Read(Application app, string path)
        {
            var root = JObject.Parse(File.ReadAllText(path));
            var doc = new Document
            {
                Application = app,
                PathName = path,
                Title = (string)root["title"] ?? Path.GetFileNameWithoutExtension(path),
            };
            if (string.Equals((string)root["units"], "Metric", StringComparison.OrdinalIgnoreCase))
                doc.units = new Units(UnitSystem.Metric);
            foreach (var kv in CategoryNames.Known)
                doc.Settings.Categories.items.Add(new Category { Id = new ElementId(kv.Key), Name = kv.Value.Name, HasMaterialQuantities = kv.Value.Materials });

            var items = (root["elements"] as JArray ?? new JArray()).Cast<JObject>().ToList();
            var made = new List<(Element, JObject)>();
            foreach (var j in items)
            {
                string cls = (string)j["class"] ?? "Element";
                if (!classes.TryGetValue(cls, out var type))
                    throw new Exceptions.ArgumentException("Unknown element class '" + cls + "' in " + path + ".");
                var e = (Element)Activator.CreateInstance(type, true);
                int id = (int)j["id"];
                e.Id = new ElementId(id);
                e.UniqueId = (string)j["uniqueId"] ?? "4f0bd1e4-7c2a-4a8e-9d53-6b1f2a3c5d7e-" + id.ToString("x8");
                e.name = (string)j["name"] ?? "";
                string cat = (string)j["category"];
                if (cat != null)
                    e.Category = doc.Settings.Categories.get_Item((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), cat));
                else if (classCategory.TryGetValue(cls, out var bic))
                    e.Category = doc.Settings.Categories.get_Item(bic);
                doc.Add(e);
                made.Add((e, j));
            }
            foreach (var (e, j) in made) Fill(doc, e, j, path);

            var viewId = (int?)root["activeView"];
            // This falls back to the first View or to a new "{3D}" view, so ActiveView is never
            // null here. Revit gives null as the ActiveView of a document that is not the active
            // document in its window.
            doc.ActiveView = viewId.HasValue ? doc.GetElement(new ElementId(viewId.Value)) as View : doc.Elements.OfType<View>().FirstOrDefault();
            if (doc.ActiveView == null)
            {
                var v = new View { Id = new ElementId(doc.nextId), UniqueId = Guid.NewGuid() + "-00000000", name = "{3D}" };
                doc.Add(v);
                doc.ActiveView = v;
            }
            return doc;
        }

        static ElementId Id(JToken t) => t == null || t.Type == JTokenType.Null ? ElementId.InvalidElementId : new ElementId((int)t);
        static XYZ Point(JToken t) => t == null ? null : new XYZ((double)t[0], (double)t[1], (double)t[2]);

        static void Fill(Document doc, Element e, JObject j, string path)
        {
            e.typeId = Id(j["type"]);
            e.CreatedPhaseId = Id(j["createdPhase"]);
            if (j["designOption"] != null) e.DesignOption = doc.GetElement(Id(j["designOption"])) as DesignOption;
            if (j["boundingBox"] is JObject bb) e.boundingBox = new BoundingBoxXYZ { Min = Point(bb["min"]), Max = Point(bb["max"]) };
            if (j["location"] is JObject loc)
            {
                if (loc["point"] != null) e.Location = new LocationPoint { Point = Point(loc["point"]) };
                else if (loc["curve"] is JArray c) e.Location = new LocationCurve { Curve = Line.CreateBound(Point(c[0]), Point(c[1])) };
            }
            foreach (JObject p in j["parameters"] as JArray ?? new JArray()) e.parameters.Add(ReadParameter(e, p));
            foreach (JObject m in j["materials"] as JArray ?? new JArray())
                e.materials.Add(new MaterialQuantity { MaterialId = Id(m["id"]), Area = (double?)m["area"] ?? 0, Volume = (double?)m["volume"] ?? 0, Paint = (bool?)m["paint"] ?? false });

            switch (e)
            {
                case FamilySymbol s: s.familyId = Id(j["family"]); s.FamilyName = s.Family?.Name ?? ""; break;
                case RevitLinkType lt: lt.FamilyName = "Linked Revit Model"; lt.loaded = (bool?)j["loaded"] ?? true; break;
                case ElementType t: t.FamilyName = (string)j["familyName"] ?? ""; break;
                case Family f: f.FamilyCategory = f.Category; f.Category = null; break;
                case Level l: l.Elevation = (double?)j["elevation"] ?? 0; break;
                case DesignOption o: o.IsPrimary = (bool?)j["primary"] ?? false; o.SetName = (string)j["set"]; break;
                case Wall w: w.Flipped = (bool?)j["flipped"] ?? false; break;
                case FamilyInstance f:
                    f.HandFlipped = (bool?)j["handFlipped"] ?? false;
                    f.FacingFlipped = (bool?)j["facingFlipped"] ?? false;
                    f.hostId = Id(j["host"]);
                    f.superId = Id(j["superComponent"]);
                    f.roomId = Id(j["room"]);
                    f.fromRoomId = Id(j["fromRoom"]);
                    f.toRoomId = Id(j["toRoom"]);
                    break;
                case RevitLinkInstance li:
                    string file = (string)j["file"];
                    if (file != null)
                    {
                        string linkPath = Path.Combine(Path.GetDirectoryName(path), file);
                        if (File.Exists(linkPath)) li.linkDocument = Read(doc.Application, linkPath);
                    }
                    break;
                case View v:
                    if (j["shows"] is JArray shows) v.visible = new HashSet<ElementId>(shows.Select(Id));
                    break;
            }
            if (e is SpatialElement se)
            {
                se.Number = (string)j["number"] ?? "";
                se.Area = (double?)j["area"] ?? 0;
                se.Perimeter = (double?)j["perimeter"] ?? 0;
                if (se is Room r) r.Volume = (double?)j["volume"] ?? 0;
            }
        }

        static readonly Dictionary<string, ForgeTypeId> specs = new Dictionary<string, ForgeTypeId>
        {
            { "length", SpecTypeId.Length }, { "area", SpecTypeId.Area }, { "volume", SpecTypeId.Volume },
            { "number", SpecTypeId.Number }, { "yesno", SpecTypeId.Boolean.YesNo }, { "text", SpecTypeId.String.Text },
        };

        static Parameter ReadParameter(Element e, JObject j)
        {
            var v = j["value"];
            string storage = (string)j["storage"]
                ?? (v == null || v.Type == JTokenType.String ? "String" : v.Type == JTokenType.Integer ? "Integer" : v.Type == JTokenType.Boolean ? "Integer" : "Double");
            var st = (StorageType)Enum.Parse(typeof(StorageType), storage);
            string spec = (string)j["spec"] ?? (st == StorageType.String ? "text" : st == StorageType.Integer ? (v?.Type == JTokenType.Boolean ? "yesno" : null) : st == StorageType.Double ? "number" : null);
            var bip = j["builtIn"] != null ? (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), (string)j["builtIn"]) : BuiltInParameter.INVALID;
            var def = new Definition { Name = (string)j["name"], BuiltInParameter = bip, dataType = spec != null && specs.TryGetValue(spec, out var f) ? f : new ForgeTypeId("") };
            object value = null;
            if (v != null && v.Type != JTokenType.Null)
                switch (st)
                {
                    case StorageType.String: value = (string)v; break;
                    case StorageType.Integer: value = v.Type == JTokenType.Boolean ? ((bool)v ? 1 : 0) : (int)v; break;
                    case StorageType.Double: value = (double)v; break;
                    case StorageType.ElementId: value = new ElementId((int)v); break;
                }
            return new Parameter
            {
                Element = e, Definition = def, StorageType = st, value = value, IsReadOnly = (bool?)j["readOnly"] ?? false,
            };
        }
    }
}
