// Stand-in for the Revit API (Autodesk.Revit.DB BuiltInCategory, BuiltInParameter, BuiltInParameterGroup): Revit is the host
// program and is not on these machines. BuiltInCategory carries Revit's documented values, since the add-in casts category ids to it.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only a subset of Revit's categories is defined. A category id outside this subset casts to
    /// an unnamed enum value here, while Revit has a member for it.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_Furniture = -2000080,
        OST_IOSModelGroups = -2000095,
        OST_Columns = -2000100,
        OST_Stairs = -2000120,
        OST_StairsRailing = -2000126,
        OST_GenericModel = -2000151,
        OST_Rooms = -2000160,
        OST_DesignOptionSets = -2000164,
        OST_DesignOptions = -2000165,
        OST_CurtainWallPanels = -2000170,
        OST_CurtainWallMullions = -2000171,
        OST_Ramps = -2000180,
        OST_Levels = -2000240,
        OST_Materials = -2000700,
        OST_Casework = -2001000,
        OST_ElectricalEquipment = -2001040,
        OST_ElectricalFixtures = -2001060,
        OST_LightingFixtures = -2001120,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_Site = -2001260,
        OST_StructuralFoundation = -2001300,
        OST_StructuralFraming = -2001320,
        OST_StructuralColumns = -2001330,
        OST_Topography = -2001340,
        OST_SpecialityEquipment = -2001350,
        OST_RvtLinks = -2001352,
        OST_Planting = -2001360,
        OST_ProjectInformation = -2003101,
        OST_MEPSpaces = -2003600,
        OST_DuctTerminal = -2008013,
    }

    // Revit's category names (as Category.Name gives them) and whether the category reports material quantities.
    internal static class CategoryNames
    {
        internal static readonly Dictionary<BuiltInCategory, (string Name, bool Materials)> Known = new Dictionary<BuiltInCategory, (string, bool)>
        {
            { BuiltInCategory.OST_Walls, ("Walls", true) }, { BuiltInCategory.OST_Windows, ("Windows", true) },
            { BuiltInCategory.OST_Doors, ("Doors", true) }, { BuiltInCategory.OST_Floors, ("Floors", true) },
            { BuiltInCategory.OST_Roofs, ("Roofs", true) }, { BuiltInCategory.OST_Ceilings, ("Ceilings", true) },
            { BuiltInCategory.OST_Furniture, ("Furniture", true) }, { BuiltInCategory.OST_IOSModelGroups, ("Model Groups", false) },
            { BuiltInCategory.OST_Columns, ("Columns", true) }, { BuiltInCategory.OST_Stairs, ("Stairs", true) },
            { BuiltInCategory.OST_StairsRailing, ("Railings", true) }, { BuiltInCategory.OST_GenericModel, ("Generic Models", true) },
            { BuiltInCategory.OST_Rooms, ("Rooms", false) }, { BuiltInCategory.OST_DesignOptionSets, ("Design Option Sets", false) },
            { BuiltInCategory.OST_DesignOptions, ("Design Options", false) }, { BuiltInCategory.OST_CurtainWallPanels, ("Curtain Panels", true) },
            { BuiltInCategory.OST_CurtainWallMullions, ("Curtain Wall Mullions", true) }, { BuiltInCategory.OST_Ramps, ("Ramps", true) },
            { BuiltInCategory.OST_Levels, ("Levels", false) }, { BuiltInCategory.OST_Materials, ("Materials", false) },
            { BuiltInCategory.OST_Casework, ("Casework", true) }, { BuiltInCategory.OST_ElectricalEquipment, ("Electrical Equipment", true) },
            { BuiltInCategory.OST_ElectricalFixtures, ("Electrical Fixtures", true) }, { BuiltInCategory.OST_LightingFixtures, ("Lighting Fixtures", true) },
            { BuiltInCategory.OST_MechanicalEquipment, ("Mechanical Equipment", true) }, { BuiltInCategory.OST_PlumbingFixtures, ("Plumbing Fixtures", true) },
            { BuiltInCategory.OST_Site, ("Site", true) }, { BuiltInCategory.OST_StructuralFoundation, ("Structural Foundations", true) },
            { BuiltInCategory.OST_StructuralFraming, ("Structural Framing", true) }, { BuiltInCategory.OST_StructuralColumns, ("Structural Columns", true) },
            { BuiltInCategory.OST_Topography, ("Topography", true) }, { BuiltInCategory.OST_SpecialityEquipment, ("Specialty Equipment", true) },
            { BuiltInCategory.OST_RvtLinks, ("RVT Links", false) }, { BuiltInCategory.OST_Planting, ("Planting", true) },
            { BuiltInCategory.OST_ProjectInformation, ("Project Information", false) }, { BuiltInCategory.OST_MEPSpaces, ("Spaces", false) },
            { BuiltInCategory.OST_DuctTerminal, ("Air Terminals", true) },
        };
    }

    // The add-in never casts an id to BuiltInParameter; these values only tell the members apart.
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_FAMILY_AND_TYPE = -1002052,
        DESIGN_OPTION_PARAM = -1002100,
        FUNCTION_PARAM = -1002106,
        UNIFORMAT_CODE = -1002500,
        ROOM_NAME = -1006902,
        ROOM_NUMBER = -1006901,
        ROOM_AREA = -1006919,
        ROOM_PERIMETER = -1006917,
        ROOM_VOLUME = -1006921,
    }

    /// <summary>
    /// Revit defines many parameter groups; this stub has only INVALID.
    /// </summary>
    public enum BuiltInParameterGroup
    {
        INVALID = -1,
    }
}
