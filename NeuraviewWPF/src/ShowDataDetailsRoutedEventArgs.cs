/*
 * Routed event arguments carrying one data source for a details request; the property starts null
 * and is stored without checks.
 */
using System.Windows;
using Cyriza;

namespace NeuraviewWPF
{
    public class ShowDataDetailsRoutedEventArgs : RoutedEventArgs
    {
        private IDataSourceInfo m_dataSourceInfo = null;

        public IDataSourceInfo DataSourceInfo
        {
            get { return this.m_dataSourceInfo; }
            set { this.m_dataSourceInfo = value; }
        }
    }
}
