/*
 * Registers a COM class object at startup so other processes can hand files to this running
 * instance. Those file lists are moved onto the UI thread before they reach the main window.
 */
using System;
using System.Windows;

namespace NeuraviewWPF
{
    public partial class App : Application
    {
        private readonly System.Runtime.InteropServices.RegistrationServices _registration = new System.Runtime.InteropServices.RegistrationServices();
        private int _registrationCookie;

        public void OpenFilesAsync(string[] files)
        {
            // COM calls can arrive on another thread, so off the UI thread the call is queued
            // through the dispatcher and runs again there.
            if (CheckAccess())
            {
                ((MainWindow)MainWindow).OpenFilesAsync(files);
                return;
            }

            Dispatcher.BeginInvoke(new Action<string[]>(OpenFilesAsync), new object[] { files });
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            _registrationCookie = _registration.RegisterTypeForComClients(typeof(Cyriza.NeuraviewFileOpenDropTarget), System.Runtime.InteropServices.RegistrationClassContext.LocalServer, System.Runtime.InteropServices.RegistrationConnectionType.MultipleUse);
        }

        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            base.OnExit(e);

            // Revokes the startup registration using the cookie it returned.
            _registration.UnregisterTypeForComClients(_registrationCookie);
        }
    }
}
