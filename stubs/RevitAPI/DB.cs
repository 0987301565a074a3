// Stand-in for the Revit API (Autodesk.Revit.DB): Revit is the host program and is not on these machines.
// Only the types and members that the add-in calls; the model lives in memory (see Model.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static ElementId InvalidElementId => new ElementId(-1);
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory id) { IntegerValue = (int)id; }
        public ElementId(BuiltInParameter id) { IntegerValue = (int)id; }
        public int IntegerValue { get; }
        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public override string ToString() => IntegerValue.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Element
    {
        internal string name = "";
        internal readonly List<Parameter> parameters = new List<Parameter>();
        internal readonly List<MaterialQuantity> materials = new List<MaterialQuantity>();
        internal readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        internal ElementId typeId = ElementId.InvalidElementId;
        internal BoundingBoxXYZ boundingBox;

        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public Document Document { get; internal set; }
        public Category Category { get; internal set; }
        // Like Revit, an instance with no name of its own is called by its type's name.
        public virtual string Name
        {
            get => string.IsNullOrEmpty(name) && !(this is ElementType) && Document?.GetElement(typeId) is ElementType t ? t.Name : name;
            set => name = value;
        }
        public DesignOption DesignOption { get; internal set; }
        public Location Location { get; internal set; }
        public ElementId CreatedPhaseId { get; internal set; } = ElementId.InvalidElementId;
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;
        // Whether a view shows the element (types, families, materials, levels, views and such are not drawn).
        internal virtual bool Graphical => !(this is ElementType);

        public ParameterSet Parameters
        {
            get { var s = new ParameterSet(); foreach (var p in AllParameters()) s.Add(p); return s; }
        }
        public ParameterMap ParametersMap
        {
            get { var m = new ParameterMap(); foreach (var p in AllParameters()) if (!m.Contains(p.Definition.Name)) m.Insert(p.Definition.Name, p); return m; }
        }
        // Parameters Revit computes from the element itself.
        internal IEnumerable<Parameter> BuiltInParameters()
        {
            if (!(this is ElementType) && typeId != ElementId.InvalidElementId && Document?.GetElement(typeId) is ElementType t)
            {
                string v = (t.FamilyName ?? "") + ": " + t.Name;
                yield return Parameter.Computed(this, "Family and Type", BuiltInParameter.ALL_MODEL_FAMILY_AND_TYPE, StorageType.ElementId, typeId, v);
            }
            if (!(this is ElementType) && Category != null)
            {
                // Revit's "Design Option" text: "Main Model", or the option set and option names.
                var opt = DesignOption;
                string text = opt == null ? "Main Model" : string.IsNullOrEmpty(opt.SetName) ? opt.Name : opt.SetName + " : " + opt.Name;
                yield return Parameter.Computed(this, "Design Option", BuiltInParameter.DESIGN_OPTION_PARAM, StorageType.String, text, text);
            }
            if (this is SpatialElement se)
            {
                yield return Parameter.Computed(this, "Name", BuiltInParameter.ROOM_NAME, StorageType.String, se.name, se.name);
                yield return Parameter.Computed(this, "Number", BuiltInParameter.ROOM_NUMBER, StorageType.String, se.Number, se.Number);
                yield return Parameter.Computed(this, "Area", BuiltInParameter.ROOM_AREA, StorageType.Double, se.Area, null, SpecTypeId.Area);
                yield return Parameter.Computed(this, "Perimeter", BuiltInParameter.ROOM_PERIMETER, StorageType.Double, se.Perimeter, null, SpecTypeId.Length);
                if (se is Architecture.Room r)
                    yield return Parameter.Computed(this, "Volume", BuiltInParameter.ROOM_VOLUME, StorageType.Double, r.Volume, null, SpecTypeId.Volume);
            }
        }
        // Parameters given in the model file come first, so a name listed there hides a computed one.
        internal virtual IEnumerable<Parameter> AllParameters() => parameters.Concat(BuiltInParameters().Where(b => !parameters.Any(p => p.Definition.Name == b.Definition.Name)));
        public IList<Parameter> GetParameters(string name) => AllParameters().Where(p => p.Definition.Name == name).ToList();
        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter parameterId) => AllParameters().FirstOrDefault(p => p.BuiltIn == parameterId);
        public ElementId GetTypeId() => typeId;
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
            materials.Where(m => m.Paint == returnPaintMaterials).Select(m => m.MaterialId).ToList();
        public double GetMaterialArea(ElementId materialId, bool usePaintMaterial) =>
            materials.Where(m => m.MaterialId == materialId && m.Paint == usePaintMaterial).Sum(m => m.Area);
        public double GetMaterialVolume(ElementId materialId) =>
            materials.Where(m => m.MaterialId == materialId && !m.Paint).Sum(m => m.Volume);
        /// <summary>
        /// The view argument is ignored: each view gets the one box kept for the element, unlike
        /// Revit, which gives a view-specific box for a view and the model box for null.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => boundingBox;
        /// <summary>
        /// Each element yields an empty geometry whatever the options, unlike Revit, which returns
        /// the element's solids, curves and instances, or null when it has none.
        /// </summary>
        public GeometryElement get_Geometry(Options options) => new GeometryElement();
        /// <summary>
        /// Always null here, unlike Revit, which returns the geometry object the reference points
        /// to.
        /// </summary>
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => null;
        /// <summary>
        /// A null schema gives an empty entity here, unlike Revit, which throws on a null argument.
        /// </summary>
        public Entity GetEntity(Schema schema) => schema != null && entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();
        public void SetEntity(Entity entity) { Document?.Change(); entities[entity.Schema.GUID] = entity.Copy(); }
        public bool DeleteEntity(Schema schema) { Document?.Change(); return schema != null && entities.Remove(schema.GUID); }
    }

    internal class MaterialQuantity
    {
        public ElementId MaterialId;
        public double Area, Volume;
        public bool Paint;
    }

    public class ElementType : Element
    {
        internal string FamilyName { get; set; } = "";
    }

    public enum StorageType { None = 0, Integer = 1, Double = 2, String = 3, ElementId = 4 }

    public class Definition
    {
        internal ForgeTypeId dataType = new ForgeTypeId("");
        public string Name { get; internal set; }
        public ForgeTypeId GetDataType() => dataType;
        internal BuiltInParameter BuiltInParameter { get; set; } = BuiltInParameter.INVALID;
    }
    public class ExternalDefinition : Definition
    {
    }

    public class Parameter
    {
        internal object value;
        internal string computedText;
        internal bool computed;

        public Element Element { get; internal set; }
        public Definition Definition { get; internal set; }
        public StorageType StorageType { get; internal set; }
        internal bool IsReadOnly { get; set; }
        public bool HasValue => value != null;
        internal BuiltInParameter BuiltIn => Definition.BuiltInParameter;

        internal static Parameter Computed(Element e, string name, BuiltInParameter bip, StorageType st, object value, string text, ForgeTypeId spec = null) =>
            new Parameter { Element = e, Definition = new Definition { Name = name, BuiltInParameter = bip, dataType = spec ?? new ForgeTypeId("") }, StorageType = st, value = value, IsReadOnly = true, computed = true, computedText = text };

        public string AsString() => StorageType == StorageType.String ? value as string : null;
        public double AsDouble() => StorageType == StorageType.Double && value != null ? Convert.ToDouble(value) : 0.0;
        public int AsInteger() => StorageType == StorageType.Integer && value != null ? Convert.ToInt32(value) : 0;
        public ElementId AsElementId() => StorageType == StorageType.ElementId && value is ElementId id ? id : ElementId.InvalidElementId;
        public string AsValueString()
        {
            if (computedText != null) return computedText;
            switch (StorageType)
            {
                case StorageType.String: return AsString();
                case StorageType.Integer:
                    if (Definition.GetDataType() == SpecTypeId.Boolean.YesNo) return AsInteger() == 0 ? "No" : "Yes";
                    return AsInteger().ToString();
                case StorageType.Double: return UnitFormat.Format(Element?.Document, Definition.GetDataType(), AsDouble());
                case StorageType.ElementId:
                    var id = AsElementId();
                    var e = Element?.Document?.GetElement(id);
                    return e != null ? e.Name : (id.IntegerValue < 0 ? "" : id.IntegerValue.ToString());
            }
            return null;
        }
        public ForgeTypeId GetUnitTypeId() => Element?.Document?.GetUnits().GetFormatOptions(Definition.GetDataType()).GetUnitTypeId() ?? new ForgeTypeId("");
        public bool Set(string v) => Assign(StorageType.String, v);
        public bool Set(double v) => Assign(StorageType.Double, v);
        public bool Set(int v) => Assign(StorageType.Integer, v);
        public bool Set(ElementId v) => Assign(StorageType.ElementId, v);
        /// <summary>
        /// A Double is parsed as a plain invariant number and stored as is, so text with a unit
        /// symbol fails, unlike Revit, which reads the text in the document's display units and
        /// converts it.
        /// </summary>
        public bool SetValueString(string text)
        {
            switch (StorageType)
            {
                case StorageType.String: return Set(text);
                case StorageType.Integer: return int.TryParse(text, out var i) && Set(i);
                case StorageType.Double: return double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) && Set(d);
            }
            return false;
        }
        bool Assign(StorageType st, object v)
        {
            if (IsReadOnly || computed)
                throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            if (st != StorageType)
                return false;
            Element?.Document?.Change();
            value = v;
            return true;
        }
    }

    public class ParameterSet : IEnumerable
    {
        readonly List<Parameter> items = new List<Parameter>();
        public int Size => items.Count;
        internal void Add(Parameter p) => items.Add(p);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ParameterMap : IEnumerable
    {
        readonly Dictionary<string, Parameter> items = new Dictionary<string, Parameter>();
        internal bool Contains(string key) => items.ContainsKey(key);
        internal void Insert(string key, Parameter p) { items[key] = p; }
        // Like Revit, a name that is not in the map throws.
        public Parameter this[string key] => items.TryGetValue(key, out var p) ? p : throw new Exceptions.ArgumentException("The key " + key + " is not in the map.");
        public IEnumerator GetEnumerator() => items.Values.GetEnumerator();
    }

    public class ElementSet : IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        public int Size => items.Count;
        public bool Insert(Element e) { if (items.Contains(e)) return false; items.Add(e); return true; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        public ElementSetIterator ForwardIterator() => new ElementSetIterator(items);
    }
    public class ElementSetIterator
    {
        readonly List<Element> items; int pos = -1;
        internal ElementSetIterator(List<Element> items) { this.items = items; }
        public bool MoveNext() => ++pos < items.Count;
        public object Current => items[pos];
    }

    public class Category
    {
        public ElementId Id { get; internal set; }
        public string Name { get; internal set; }
        public bool HasMaterialQuantities { get; internal set; }
        /// <summary>
        /// A null document gives null here, unlike Revit, which throws on a null argument.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document?.Settings.Categories.get_Item(categoryId);
    }

    public class Categories : IEnumerable
    {
        internal readonly List<Category> items = new List<Category>();
        public Category get_Item(string name) => items.FirstOrDefault(c => c.Name == name);
        public Category get_Item(BuiltInCategory bic) => items.FirstOrDefault(c => c.Id.IntegerValue == (int)bic);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
    public class CategorySet : IEnumerable
    {
        readonly List<Category> items = new List<Category>();
        public int Size => items.Count;
        public bool Insert(Category c) { if (c == null || items.Contains(c)) return false; items.Add(c); return true; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    // Document.Settings (Revit's class is named Settings; the add-in imports its own Properties.Settings beside this namespace).
    public class DocumentSettings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Level : Element
    {
        internal override bool Graphical => false;
        public double Elevation { get; internal set; }
    }
    public class Material : Element
    {
        internal override bool Graphical => false;
    }
    public class DesignOption : Element
    {
        internal override bool Graphical => false;
        public bool IsPrimary { get; internal set; }
        internal string SetName { get; set; }
    }
    public class ProjectInfo : Element
    {
        internal override bool Graphical => false;
    }
    public class Family : Element
    {
        internal override bool Graphical => false;
        public Category FamilyCategory { get; internal set; }
    }
    public class FamilySymbol : ElementType
    {
        internal ElementId familyId = ElementId.InvalidElementId;
        public Family Family => Document?.GetElement(familyId) as Family;
    }
    public class GroupType : ElementType { }
    public enum WallFunction { Interior = 0, Exterior = 1, Foundation = 2, Retaining = 3, Soffit = 4, CoreShaft = 5 }
    public enum WallLocationLine { WallCenterline = 0, CoreCenterline = 1, FinishFaceExterior = 2, FinishFaceInterior = 3, CoreExterior = 4, CoreInterior = 5 }
    public enum ShellLayerType { Exterior = 0, Interior = 1 }

    public class HostObject : Element
    {
        /// <summary>
        /// All four flags are ignored: only family instances hosted by this element are listed,
        /// unlike Revit, which adds openings, shadows and embedded walls as the flags ask.
        /// </summary>
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
            Document.Elements.OfType<FamilyInstance>().Where(f => f.hostId == Id).Select(f => f.Id).ToList();
    }
    public class Wall : HostObject
    {
        public bool Flipped { get; internal set; }
    }
    public class RoofBase : HostObject { }
    public class WallSweep : Element { }
    public class Part : Element { }
    public class SpatialElement : Element
    {
        public string Number { get; internal set; } = "";
        public double Area { get; internal set; }
        public double Perimeter { get; internal set; }
        /// <summary>
        /// Always an empty list here, unlike Revit, which returns the boundary loops of a placed,
        /// bounded room or space.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) => new List<IList<BoundarySegment>>();
    }
    public class SpatialElementBoundaryOptions { }
    public class BoundarySegment { }

    public class Instance : Element { }
    public class FamilyInstance : Instance
    {
        internal ElementId hostId = ElementId.InvalidElementId, superId = ElementId.InvalidElementId;
        internal ElementId roomId = ElementId.InvalidElementId, fromRoomId = ElementId.InvalidElementId, toRoomId = ElementId.InvalidElementId;
        public FamilySymbol Symbol => Document?.GetElement(GetTypeId()) as FamilySymbol;
        public bool HandFlipped { get; internal set; }
        public bool FacingFlipped { get; internal set; }
        public Element SuperComponent => Document?.GetElement(superId);
        public Architecture.Room Room => Document?.GetElement(roomId) as Architecture.Room;
        public Architecture.Room FromRoom => Document?.GetElement(fromRoomId) as Architecture.Room;
        public Architecture.Room ToRoom => Document?.GetElement(toRoomId) as Architecture.Room;
    }

    public class View : Element
    {
        internal override bool Graphical => false;
        internal HashSet<ElementId> isolated;
        public void IsolateElementsTemporary(ICollection<ElementId> elementIds) { isolated = new HashSet<ElementId>(elementIds); }
        public void DisableTemporaryViewMode(TemporaryViewMode mode) { if (mode == TemporaryViewMode.TemporaryHideIsolate) isolated = null; }
        internal HashSet<ElementId> visible;
        // The elements the view shows: those listed for it in the model file (all when none are listed), less a temporary isolate.
        internal bool Shows(Element e) => (visible == null || visible.Contains(e.Id)) && (isolated == null || isolated.Contains(e.Id));
    }
    public enum TemporaryViewMode { TemporaryHideIsolate = 2 }

    public class RevitLinkType : ElementType
    {
        internal bool loaded = true;
        public LinkedFileStatus GetLinkedFileStatus() => loaded ? LinkedFileStatus.Loaded : LinkedFileStatus.NotFound;
    }
    public class RevitLinkInstance : Instance
    {
        internal Document linkDocument;
        public Document GetLinkDocument() => (Document?.GetElement(GetTypeId()) as RevitLinkType)?.GetLinkedFileStatus() == LinkedFileStatus.Loaded ? linkDocument : null;
    }
    public enum LinkedFileStatus { NotFound = 1, Loaded = 3 }

    public class Dimension : Element
    {
        /// <summary>
        /// Fixed values: no segments, never locked, no label unless set, and empty segment and
        /// reference lists, unlike Revit, which reports the dimension's own.
        /// </summary>
        public int NumberOfSegments => 0;
        public bool IsLocked => false;
        public FamilyParameter FamilyLabel { get; set; }
        public DimensionSegmentArray Segments => new DimensionSegmentArray();
        public ReferenceArray References => new ReferenceArray();
    }
    public class DimensionSegment { public bool IsLocked => false; }
    public class DimensionSegmentArray : IEnumerable { public IEnumerator GetEnumerator() { yield break; } }

}
