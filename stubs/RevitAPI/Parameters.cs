// Stand-in for the Revit API (Autodesk.Revit.DB shared parameters, bindings, family manager): Revit is the host program and
// is not on these machines. Kept in memory only.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        public string Name { get; set; }
        public ForgeTypeId Type { get; set; }
    }
    public class DefinitionFile
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }
    public class DefinitionGroups : IEnumerable
    {
        readonly List<DefinitionGroup> items = new List<DefinitionGroup>();
        public int Size => items.Count;
        public DefinitionGroup get_Item(string name) => items.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null) throw new Exceptions.ArgumentException("A group named " + name + " already exists.");
            var g = new DefinitionGroup(name);
            items.Add(g);
            return g;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        public string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }
    public class Definitions : IEnumerable
    {
        readonly List<Definition> items = new List<Definition>();
        public int Size => items.Count;
        public Definition get_Item(string name) => items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            var d = new ExternalDefinition { Name = options.Name, dataType = options.Type };
            items.Add(d);
            return d;
        }
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
    public abstract class Binding { }
    public class InstanceBinding : Binding { }
    public class TypeBinding : Binding { }
    public class BindingMap : IEnumerable
    {
        readonly Dictionary<Definition, Binding> items = new Dictionary<Definition, Binding>();
        public bool Insert(Definition key, Binding item) { if (items.ContainsKey(key)) return false; items[key] = item; return true; }
        /// <summary>
        /// The parameterGroup argument is ignored in this stub, whereas Revit places the bound
        /// parameter under that group.
        /// </summary>
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup) => Insert(key, item);
        public IEnumerator GetEnumerator() => items.Values.GetEnumerator();
    }

    public class FamilyManager
    {
        public FamilyType CurrentType { get; set; }
        /// <summary>
        /// AddParameter returns a bare FamilyParameter, and every Set overload does nothing. Family
        /// parameters therefore keep no name, storage type or value here, unlike in Revit's
        /// FamilyManager.
        /// </summary>
        public FamilyParameter AddParameter(string parameterName, BuiltInParameterGroup parameterGroup, Category familyCategory, bool isInstance) => new FamilyParameter();
        public void Set(FamilyParameter familyParameter, string value) { }
        public void Set(FamilyParameter familyParameter, double value) { }
        public void Set(FamilyParameter familyParameter, int value) { }
        public void Set(FamilyParameter familyParameter, ElementId value) { }
    }
    public class FamilyType { }
    public class FamilyParameter { public StorageType StorageType => StorageType.None; }
}
