using System.ComponentModel;

namespace QuaveVex.Revit.XRAY.Business
{
    /// <summary>
    /// Base of the business entities: tells bound views when a property changes.
    /// </summary>
    public abstract class ObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
