/*
 * Lists each subchannel of a data source as a checkable row and reports the user's choice through
 * one event. The constructor builds one SubChannelListItem per subchannel index before
 * InitializeComponent, then binds that list to _selectedChannels and shows the source path. The
 * Open button copies the numbers of the checked rows into a SubchannelsSelectedRoutedEventArgs,
 * while Cancel sends the same kind of args with an empty selection. An Open with nothing checked
 * therefore looks the same to a handler as a Cancel.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Cyriza;

namespace NeuraviewWPF
{
    public class SubchannelsSelectedRoutedEventArgs : RoutedEventArgs
    {
        ObservableCollection<uint> _selectedSubchannels;
        IDataSourceInfo _dataSourceInfo;
        SubchannelSelect _ssUI;

        /// <summary>
        /// Creating the collection here lets Open_Click add to it without a null check, and leaves
        /// it empty for Cancel.
        /// </summary>
        public SubchannelsSelectedRoutedEventArgs()
        {
            SelectedSubchannels = new ObservableCollection<uint>();
        }

        public ObservableCollection<uint> SelectedSubchannels
        {
            get { return _selectedSubchannels; }
            set { _selectedSubchannels = value; }
        }

        public IDataSourceInfo DataSourceInfo
        {
            get { return _dataSourceInfo; }
            set { _dataSourceInfo = value; }
        }

        public SubchannelSelect SubchannelSelectUI
        {
            get { return _ssUI; }
            set { _ssUI = value; }
        }
    }

    /// <summary>
    /// Is one row of the list, and raising PropertyChanged from IsSelected keeps a bound check box
    /// in step with the value; the setter raises the event even when the value is unchanged.
    /// </summary>
    class SubChannelListItem : INotifyPropertyChanged
    {
        private bool _isSelected = false;

        public event PropertyChangedEventHandler PropertyChanged;

        public uint ChannelNumber { get; set; }
        public string ChannelString { get; set; }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set 
            { 
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot make the call hit null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

    }

    /// <summary>
    /// Interaction logic for SubchannelSelect.xaml
    /// </summary>

    public partial class SubchannelSelect : UserControl
    {
        public event SubchannelsSelectedRoutedEventHandler SubchannelsSelected;
        ObservableCollection<SubChannelListItem> _subchannelList = new ObservableCollection<SubChannelListItem>();
        IDataSourceInfo _dataSource = null;

        public SubchannelSelect(IDataSourceInfo source)
        {
            _dataSource = source;
            // A count of zero or less skips the loop and leaves the list empty.
            int channelCount = source.GetSubchannelCount();
            for (int i = 0; i < channelCount; i++)
            {
                SubChannelListItem item = new SubChannelListItem();
                item.IsSelected = false;
                // The channel number is the loop index, so it matches the row's position: the
                // third row carries 2.
                item.ChannelNumber = (uint)i;
                item.ChannelString = source.GetLongSubchannelName(i);
                _subchannelList.Add(item);
            }

            // Named elements such as _selectedChannels exist only after InitializeComponent, so
            // binding and the path text must follow it.
            InitializeComponent();

            _selectedChannels.ItemsSource = _subchannelList;
            _fileName.Text = "Opening  " + _dataSource.GetDataSourcePath();
        }

        private void OpenSubchannels_Click(object sender, RoutedEventArgs e)
        {
            SubchannelsSelectedRoutedEventArgs args = new SubchannelsSelectedRoutedEventArgs();
            args.DataSourceInfo = _dataSource;
            args.SubchannelSelectUI = this;
            // The selected numbers come out in list order, so checking rows 3 and 0 yields {0, 3}.
            foreach(SubChannelListItem item in _subchannelList)
            {
                if (item.IsSelected)
                    args.SelectedSubchannels.Add(item.ChannelNumber);
            }

            // The event is invoked directly as a CLR event rather than routed through the element
            // tree, and with no subscriber the click does nothing.
            if(SubchannelsSelected != null)
                SubchannelsSelected(this, args);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            SubchannelsSelectedRoutedEventArgs args = new SubchannelsSelectedRoutedEventArgs();
            args.DataSourceInfo = _dataSource;
            args.SubchannelSelectUI = this;

            if (SubchannelsSelected != null)
                SubchannelsSelected(this, args);
        }
    }


}
