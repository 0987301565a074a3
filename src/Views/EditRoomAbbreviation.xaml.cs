using QuaveVex.Revit.XRAY.Business;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuaveVex.Revit.XRAY.Views
{
    /// <summary>
    /// Edits the abbreviation of a room name. The edits go to a copy, ModifiedRoomAbbreviation; a Name that another entry of the list
    /// already has is refused. SaveAndNew tells the caller to open the dialog again for a further
    /// entry.
    /// </summary>
    public partial class EditRoomAbbreviation : Window
    {
        public RoomAbbreviation ModifiedRoomAbbreviation { get; set; }
        public bool SaveAndNew { get; set; } = false;
        private ObservableCollection<RoomAbbreviation> list;

        public EditRoomAbbreviation(RoomAbbreviation item, ObservableCollection<RoomAbbreviation> list)
        {
            InitializeComponent();
            ModifiedRoomAbbreviation = new RoomAbbreviation()
            {
                Id = item.Id,
                Name = item.Name,
                Abbreviation = item.Abbreviation
            };
            this.list = list;
            DataContext = this;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (list.Any(x => x.Id != ModifiedRoomAbbreviation.Id && x.Name == ModifiedRoomAbbreviation.Name))
            {
                MessageBox.Show("Room abbreviation for '" + ModifiedRoomAbbreviation.Name + "' already exists.", "X-RAY", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            DialogResult = true;
        }

        private void SaveAndNew_Click(object sender, RoutedEventArgs e)
        {
            SaveAndNew = true;
            OK_Click(sender, e);
        }
    }
}
