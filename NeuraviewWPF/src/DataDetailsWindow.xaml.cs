/*
 * Shows the details of each opened data source; the source a plot asked about is selected. It is
 * shown and hidden through its Visibility.
 */
namespace NeuraviewWPF
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Cyriza;

    /// <summary>
    /// Interaction logic for DataDetailsWindow.xaml
    /// </summary>
    public partial class DataDetailsWindow : UserControl
    {
        private IDataSourceInfo _dataSource = null;
        private List<IDataSourceInfo> _openedDataSources = new List<IDataSourceInfo>();

        public DataDetailsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The source whose details were asked for; null when none was.
        /// </summary>
        public IDataSourceInfo DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                _dataSourceList.SelectedIndex = _openedDataSources.IndexOf(_dataSource);
            }
        }

        /// <summary>
        /// The details are read when the list is set, so a source closed later is not read again.
        /// </summary>
        public List<IDataSourceInfo> OpenedDataSources
        {
            get { return _openedDataSources; }
            set
            {
                _openedDataSources = value ?? new List<IDataSourceInfo>();
                _dataSourceList.Items.Clear();
                foreach (IDataSourceInfo dataSource in _openedDataSources)
                {
                    _dataSourceList.Items.Add(
                        dataSource.AnnotatedFilePath + "\n" +
                        "  Type: " + dataSource.GetDataType() + ", subchannel " + dataSource.GetOpenedSubchannel() + " of " + dataSource.GetSubchannelCount() + "\n" +
                        "  Records: " + dataSource.GetRecordCount() + ", from " + dataSource.GetFirstTimestamp() + " to " + dataSource.GetLastTimestamp() + " us\n" +
                        "  Largest value: " + dataSource.GetMaxDataValue() + " " + dataSource.GetDataUnits());
                }
                _dataSourceList.SelectedIndex = _openedDataSources.IndexOf(_dataSource);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
