/*
 * Business objects for the alias and abbreviation tables, which give other names to levels, types,
 * parameters, rooms and door handing. Each class keeps backing fields that default to -1 and empty
 * strings, and every setter raises a change notification through ObjectBase. Save, Create and, for
 * four of the six classes, Delete are passed on to a static manager that returns a row count. Save
 * and Delete report success when that count is above zero, and Create returns the count as it is
 * without touching Id.
 */
using Newtonsoft.Json;
using QuaveVex.Revit.XRAY.DataAccess;

namespace QuaveVex.Revit.XRAY.Business
{
    // The alias managers' inserts return the number of rows written, not the new id: callers that
    // need the Id look it up again after Create.

    /// <summary>
    /// Level name shown as another name (table LevelAlias).
    /// </summary>
    public class LevelAlias : ObjectBase
    {
        /// <summary>
        /// Still -1 after Create, so calling Save on a newly created object sends -1 as the row to
        /// update unless Id is reloaded first.
        /// </summary>
        private int _id = -1;
        private string _name = "";
        private string _alias = "";

        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public string Alias { get { return _alias; } set { _alias = value; RaisePropertyChanged("Alias"); } }

        /// <summary>
        /// Sends the stored id together with the current name and alias, and returns true only when
        /// the manager reports at least one changed row.
        /// </summary>
        public bool Save() { return LevelAliasManager.UpdateAlias(_id, _name, _alias) > 0; }
        public int Create() { return LevelAliasManager.InsertAlias(_name, _alias); }
    }

    /// <summary>
    /// Type name of a category shown as another name (table TypeAlias). Component is the Components_Id.
    /// </summary>
    public class TypeAlias : ObjectBase
    {
        private int _id = -1;
        /// <summary>
        /// The Components_Id of the category. Only Create reads it, because Save updates by Id and
        /// sends just the type and the alias.
        /// </summary>
        private int _component = -1;
        private string _type = "";
        private string _alias = "";

        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public int Component { get { return _component; } set { _component = value; RaisePropertyChanged("Component"); } }
        public string Type { get { return _type; } set { _type = value; RaisePropertyChanged("Type"); } }
        public string Alias { get { return _alias; } set { _alias = value; RaisePropertyChanged("Alias"); } }

        /// <summary>
        /// Component is not passed, so setting Component on a loaded alias and saving it does not
        /// move the alias to another category.
        /// </summary>
        public bool Save() { return TypeAliasManager.UpdateAlias(_id, _type, _alias) > 0; }
        public int Create() { return TypeAliasManager.InsertAlias(_component, _type, _alias); }
        /// <summary>
        /// Deletes by Id alone, so the object must carry the Id of a loaded row for the delete to
        /// report success.
        /// </summary>
        public bool Delete() { return TypeAliasManager.DeleteAlias(_id) > 0; }
    }

    /// <summary>
    /// Parameter name of a category shown as another name (table ParameterAlias).
    /// </summary>
    public class ParameterAlias : ObjectBase
    {
        private int _id = -1;
        private int _component = -1;
        private string _parameter = "";
        private string _alias = "";

        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public int Component { get { return _component; } set { _component = value; RaisePropertyChanged("Component"); } }
        public string Parameter { get { return _parameter; } set { _parameter = value; RaisePropertyChanged("Parameter"); } }
        public string Alias { get { return _alias; } set { _alias = value; RaisePropertyChanged("Alias"); } }

        /// <summary>
        /// Like TypeAlias, the category is fixed when the row is inserted; Save rewrites only the
        /// parameter name and its alias.
        /// </summary>
        public bool Save() { return ParameterAliasManager.UpdateAlias(_id, _parameter, _alias) > 0; }
        public int Create() { return ParameterAliasManager.InsertAlias(_component, _parameter, _alias); }
        public bool Delete() { return ParameterAliasManager.DeleteAlias(_id) > 0; }
    }

    /// <summary>
    /// Pipeline name and description sent for a type of a category (table PipelineAlias).
    /// </summary>
    public class PipelineParameterAlias : ObjectBase
    {
        private int _id = -1;
        private int _component = -1;
        private string _type = "";
        private string _alias = "";
        /// <summary>
        /// Both Save and Create send it, so a description that was never set is written as an empty
        /// string and not left as it was.
        /// </summary>
        private string _descriptionAlias = "";

        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public int Component { get { return _component; } set { _component = value; RaisePropertyChanged("Component"); } }
        public string Type { get { return _type; } set { _type = value; RaisePropertyChanged("Type"); } }
        public string Alias { get { return _alias; } set { _alias = value; RaisePropertyChanged("Alias"); } }
        public string DescriptionAlias { get { return _descriptionAlias; } set { _descriptionAlias = value; RaisePropertyChanged("DescriptionAlias"); } }

        public bool Save() { return PipelineAliasManager.UpdateAlias(_id, _type, _alias, _descriptionAlias) > 0; }
        public int Create() { return PipelineAliasManager.InsertAlias(_component, _type, _alias, _descriptionAlias); }
        public bool Delete() { return PipelineAliasManager.DeleteAlias(_id) > 0; }
    }

    /// <summary>
    /// Abbreviation of a room name (table RoomAbbreviations).
    /// </summary>
    public class RoomAbbreviation : ObjectBase
    {
        private int _id = -1;
        private string _name = "";
        private string _abbreviation = "";

        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        public string Abbreviation { get { return _abbreviation; } set { _abbreviation = value; RaisePropertyChanged("Abbreviation"); } }

        /// <summary>
        /// Uses the manager's room methods with this object's id, name and abbreviation; true only
        /// when at least one row changed.
        /// </summary>
        public bool Save() { return RoomAbbreviationsManager.UpdateRoom(_id, _name, _abbreviation) > 0; }
        public int Create() { return RoomAbbreviationsManager.InsertRoom(_name, _abbreviation); }
        public bool Delete() { return RoomAbbreviationsManager.DeleteRoom(_id) > 0; }
    }

    /// <summary>
    /// Door handing: the parameter (Name) of a category that gets L or R (table SwingAlias).
    /// A JSON import must give Category, Name, L and R.
    /// </summary>
    public class SwingAlias : ObjectBase
    {
        private int _id = -1;
        private string _name = "";
        private string _l = "";
        private string _r = "";
        /// <summary>
        /// Starts as an empty Component with Id -1, so Create before Category is set inserts a row
        /// for category -1.
        /// </summary>
        private Component _category = new Component();

        public int Id { get { return _id; } set { _id = value; RaisePropertyChanged("Id"); } }
        /// <summary>
        /// Required.Always makes Json.NET throw during deserialization when the member is missing
        /// or when it is null. The same applies to L, R and Category, so an incomplete entry fails
        /// the whole import and does not produce a half-filled alias.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        [JsonProperty(Required = Required.Always)]
        public string L { get { return _l; } set { _l = value; RaisePropertyChanged("L"); } }
        [JsonProperty(Required = Required.Always)]
        public string R { get { return _r; } set { _r = value; RaisePropertyChanged("R"); } }
        /// <summary>
        /// Only Category.Id is used by Save and Create, so the name and the other category fields
        /// read from JSON are not stored through this class.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public Component Category { get { return _category; } set { _category = value; RaisePropertyChanged("Category"); } }

        /// <summary>
        /// Unlike TypeAlias and ParameterAlias, Save also sends the category id, so the stored
        /// category follows whatever Category holds now.
        /// </summary>
        public bool Save() { return SwingAliasManager.UpdateAlias(_id, _category.Id, _name, _l, _r) > 0; }
        public int Create() { return SwingAliasManager.InsertAlias(_category.Id, _name, _l, _r); }
    }
}
