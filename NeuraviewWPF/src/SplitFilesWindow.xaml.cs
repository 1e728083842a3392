/*
 * Splits the open files at the event markers the user chooses: MFileSplitter writes each file's
 * pieces, from the start of the file to the first chosen marker, between markers, and from the
 * last marker to the end, into the chosen output folder.
 */
namespace NeuraviewWPF
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Cyriza;

    /// <summary>
    /// Interaction logic for SplitFilesWindow.xaml
    /// </summary>
    public partial class SplitFilesWindow : UserControl
    {
        private List<string> _fileList = new List<string>();
        private List<NeuraviewEventMarker> _eventMarkers = new List<NeuraviewEventMarker>();

        public SplitFilesWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The files to split.
        /// </summary>
        public List<string> FileList
        {
            get { return _fileList; }
            set { _fileList = value ?? new List<string>(); }
        }

        /// <summary>
        /// The markers the user may split at.
        /// </summary>
        public List<NeuraviewEventMarker> EventMarkerList
        {
            get { return _eventMarkers; }
            set
            {
                _eventMarkers = value ?? new List<NeuraviewEventMarker>();
                _eventMarkerList.Items.Clear();
                foreach (NeuraviewEventMarker eventMarker in _eventMarkers)
                {
                    _eventMarkerList.Items.Add(SaveEventMarkersWindow.CreateEventMarkerItemDisplay(eventMarker));
                }
            }
        }

        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                folderDialog.SelectedPath = _outputDirectoryInput.Text;
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    _outputDirectoryInput.Text = folderDialog.SelectedPath;
                }
            }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {
            string outputDirectory = _outputDirectoryInput.Text;
            if (!Directory.Exists(outputDirectory))
            {
                _resultText.Text = "Choose an existing output folder.";
                return;
            }

            List<ulong> splitTimestamps = _eventMarkerList.SelectedItems.Cast<FrameworkElement>()
                .Select(item => ((NeuraviewEventMarker)item.Tag).EventMarkerTimestamp).ToList();
            int pieceCount = 0;
            _resultText.Text = "";
            using (MFileSplitter fileSplitter = new MFileSplitter(outputDirectory))
            {
                // A file opened once per subchannel is split once.
                foreach (string filePath in _fileList.Distinct())
                {
                    try
                    {
                        pieceCount += fileSplitter.SplitFile(filePath, splitTimestamps).Count;
                    }
                    catch (IOException ex)
                    {
                        _resultText.Text += ex.Message + "\n";
                    }
                }
            }
            _resultText.Text += pieceCount + " pieces written to " + outputDirectory;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Overlay.Close(this);
        }
    }
}
