using QuaveVex.Revit.XRAY.Business;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Lists one row per room name of the model, with the abbreviation to give it. A room that
    /// already has an abbreviation in the list starts from a copy of it (same Id), so the caller
    /// saves it; the others are new (Id -1) and get created.
    /// </summary>
    public partial class CreateBulkRoomAbbreviation : Window
    {
        public ObservableCollection<RoomAbbreviation> RoomAbbreviations { get; set; } = new ObservableCollection<RoomAbbreviation>();

        public CreateBulkRoomAbbreviation(List<RoomModel> rooms, ObservableCollection<RoomAbbreviation> roomAbbreviations)
        {
            InitializeComponent();
            foreach (RoomModel room in rooms.OrderBy(r => r.RoomName))
            {
                RoomAbbreviation existing = roomAbbreviations.FirstOrDefault(a => a.Name == room.RoomName);
                if (existing != null)
                    RoomAbbreviations.Add(new RoomAbbreviation() { Id = existing.Id, Name = existing.Name, Abbreviation = existing.Abbreviation });
                else
                    RoomAbbreviations.Add(new RoomAbbreviation() { Name = room.RoomName });
            }
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            dgRows.CommitEdit(DataGridEditingUnit.Row, true);
            DialogResult = true;
        }
    }
}
