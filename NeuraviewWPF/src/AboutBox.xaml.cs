/*
 * Builds the about panel's content and handles its two buttons. The constructor looks for the
 * quickstart PDF next to the executing assembly and disables its button if the file is missing,
 * then fills the text blocks from the entry assembly's attributes. The close button does not close
 * anything itself: it raises CloseButtonClicked so the host can remove the panel. The quickstart
 * button hands the PDF path to the shell and disables itself if that throws.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;

namespace NeuraviewWPF
{
    /// <summary>
    /// Presents user information about the Neuraview, like its version, quickstart doc, and copyright info. Intended to be 
    /// a child window of the main window.
    /// </summary>
    public partial class AboutBox : UserControl
    {
        /// <summary>
        /// The leading backslash is needed because Path.GetDirectoryName returns the folder without
        /// a trailing separator, and this is joined to it by plain concatenation.
        /// </summary>
        private const string QUICKSTART_SUBLOCATION = "\\Documentation\\Neuraview Quickstart.pdf";

        /// <summary>
        /// Used when AboutBox should be closed.
        /// </summary>
        public event RoutedEventHandler CloseButtonClicked;

        /// <summary>
        /// Stays empty until the constructor builds the full path, so the click handler depends on
        /// construction having run.
        /// </summary>
        private string _quickstartGuideLocation = "";

        /// <summary>
        /// Creates a new AboutBox instance.
        /// </summary>
        public AboutBox()
        {
            this.InitializeComponent();

            //Get exe directory
            System.Reflection.Assembly exe = System.Reflection.Assembly.GetExecutingAssembly();
            string appDirectory = System.IO.Path.GetDirectoryName(exe.Location);

            _quickstartGuideLocation = appDirectory + QUICKSTART_SUBLOCATION;

            //Set error tooltip for PDF button if doc doesn't exist
            if (!File.Exists(_quickstartGuideLocation))
            {
                _showQuickstartBtn.IsEnabled = false;
                // The tooltip shows only the relative part of the path, not the full folder.
                _showQuickstartBtn.ToolTip = "Neuraview quickstart could not be found at " + QUICKSTART_SUBLOCATION;
            }

            LoadAssemblyInfo();
        }

        /// <summary>
        /// Each attribute falls back to an empty string when it is absent. For example, product P
        /// with file version V, no trademark and a 64-bit process gives "P V 64 bit".
        /// </summary>
        private void LoadAssemblyInfo()
        {
            System.Reflection.Assembly assemblyInfo = System.Reflection.Assembly.GetEntryAssembly();
            // GetEntryAssembly can return null, for example when the entry point is unmanaged. In
            // that case both text blocks keep their XAML content.
            if (assemblyInfo != null)
            {
                //Get version
                string version = string.Empty;
                object[] attrs = assemblyInfo.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    version = ((System.Reflection.AssemblyFileVersionAttribute)attrs[0]).Version;
                }


                //Get trademark
                string trademark = string.Empty;
                attrs = assemblyInfo.GetCustomAttributes(typeof(System.Reflection.AssemblyTrademarkAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    trademark = ((System.Reflection.AssemblyTrademarkAttribute)attrs[0]).Trademark;
                }

                //Get product
                string product = string.Empty;
                attrs = assemblyInfo.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    product = ((System.Reflection.AssemblyProductAttribute)attrs[0]).Product;
                }

                //Get copyright
                string copyright = string.Empty;
                attrs = assemblyInfo.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    copyright = ((System.Reflection.AssemblyCopyrightAttribute)attrs[0]).Copyright;
                }

                _detailText.Text = product + " " + version;
                
                if (!String.IsNullOrEmpty(trademark))
                {
                    _detailText.Text += " " + trademark;
                }

                // This reflects the bitness of the running process, not of the operating system,
                // so a 32-bit build on 64-bit Windows shows "32 bit".
                if (Environment.Is64BitProcess)
                {
                    _detailText.Text += " 64 bit";
                }
                else
                {
                    _detailText.Text += " 32 bit";
                }

                _copyrightText.Text = copyright;

            }
        }

        private void _closeAboutBoxBtn_Click(object sender, RoutedEventArgs e)
        {
            // The null check avoids a NullReferenceException when nobody has subscribed. The
            // sender passed on is the AboutBox, not the button.
            if (CloseButtonClicked != null)
            {
                CloseButtonClicked(this, e);
            }
        }

        private void _showQuickstartBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Given a file path, Process.Start opens it with the shell's associated viewer. A
                // missing association or a deleted file throws and is caught below.
                Process.Start(_quickstartGuideLocation);
            }
            catch (Exception)
            {
                // After one failure the button stays disabled for the lifetime of this control.
                _showQuickstartBtn.IsEnabled = false;
                _showQuickstartBtn.ToolTip = "Opening the quickstart PDF using the default PDF viewer failed.";
            }
        }


    }
}
