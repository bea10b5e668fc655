/*
 * Wraps a SearchStats value and notifies bound listeners when it changes.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Velnefen.Search
{
    public class SearchStatus : INotifyPropertyChanged
    {
        private SearchStats _value;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public SearchStats Value
        {
            get { return _value; }
            set
            {
                // Only a different value raises PropertyChanged, and the reported property name is
                // "SearchStatusChanged" rather than "Value", so handlers must test for that
                // string.
                if (value != _value)
                {
                    _value = value;
                    NotifyPropertyChanged("SearchStatusChanged");
                }
            }
        }
    }
}
