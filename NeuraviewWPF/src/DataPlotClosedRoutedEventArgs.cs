/*
 * Carries, with a routed event, the data source and the timeline plot involved when a plot closes;
 * both properties start null and are stored without checks until whoever raises the event sets
 * them.
 */
using System.Windows;
using Cyriza;

namespace NeuraviewWPF
{
    public class DataPlotClosedRoutedEventArgs : RoutedEventArgs
    {
        private IDataSourceInfo m_DataSourceInfo = null;
        public IDataSourceInfo DataSourceInfo
        {
            get { return m_DataSourceInfo; }
            set { m_DataSourceInfo = value; }
        }

        private TimelineDataPlot m_dataPlotThatClosed = null;
        public TimelineDataPlot DataPlotThatClosed
        {
            get
            {
                return this.m_dataPlotThatClosed;
            }

            set
            {
                this.m_dataPlotThatClosed = value;
            }
        }
    }
}
