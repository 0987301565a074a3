// Stand-in for the Revit API (Autodesk.Revit.DB.Architecture/.Mechanical/.Structure/.Visual, ApplicationServices, Creation,
// Attributes, Exceptions): Revit is the host program and is not on these machines.
using System;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        // As in Revit, a room's Name is its name followed by its number; setting it sets the name alone.
        public override string Name
        {
            get => string.IsNullOrEmpty(Number) ? name : name + " " + Number;
            set => name = value;
        }
        public double Volume { get; internal set; }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement { }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralWallUsage { NonBearing = 0, Bearing = 1, Shear = 2, Combined = 3 }
}

namespace Autodesk.Revit.DB.Visual
{
    // Only imported by the add-in; Revit's namespace holds its rendering-asset types such as this one.
    public class Asset { }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding();
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding();
        public Options NewGeometryOptions() => new Options();
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1 }
    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }
    public class OperationCanceledException : System.OperationCanceledException
    {
        public OperationCanceledException() : base("The user aborted the pick operation.") { }
    }
}
