using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using QuaveVex.Revit.XRAY.Helpers;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// A unit offered for conditions (e.g. "SF" in the "imperial" format). Units are kept in the
    /// units file, not in the database.
    /// </summary>
    public class Unit : ObjectBase
    {
        /// <summary>
        /// The units file: Units.xml beside the add-in assembly.
        /// </summary>
        internal static string XmlPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Units.xml");

        //Private Members
        private string _format = "";
        private string _name = "";

        #region Getters & Setters
        public string Format { get { return _format; } set { _format = value; RaisePropertyChanged("Format"); } }
        public string Name { get { return _name; } set { _name = value; RaisePropertyChanged("Name"); } }
        #endregion Getters & Setters

        #region Constructors
        public Unit() { }
        #endregion Constructors

        #region Save, Create
        /// <summary>Adds the unit to the units file.</summary>
        public void Create(Unit unit)
        {
            Unitcollection unitCollection = Read();
            unitCollection.units.Add(new Helpers.Unit() { Format = unit.Format, Value = unit.Name });
            Write(unitCollection);
        }
        /// <summary>
        /// Replaces the entry of the units file that matches the original unit's Format and Name
        /// with the modified unit. Nothing changes when no entry matches.
        /// </summary>
        public void Save(Unit modified, Unit original)
        {
            Unitcollection unitCollection = Read();
            foreach (Helpers.Unit entry in unitCollection.units)
            {
                if (entry.Format == original.Format && entry.Value == original.Name)
                {
                    entry.Format = modified.Format;
                    entry.Value = modified.Name;
                    break;
                }
            }
            Write(unitCollection);
        }
        #endregion Save, Create

        internal static Unitcollection Read()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Unitcollection));
            using (FileStream reader = new FileStream(XmlPath, FileMode.Open, FileAccess.Read))
            {
                return (Unitcollection)serializer.Deserialize(reader);
            }
        }
        private static void Write(Unitcollection unitCollection)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Unitcollection));
            using (FileStream writer = new FileStream(XmlPath, FileMode.Create))
            {
                serializer.Serialize(writer, unitCollection);
            }
        }
    }
}
