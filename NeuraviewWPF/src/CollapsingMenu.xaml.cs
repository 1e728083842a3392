/*
 * Implements a menu strip that expands into a fuller panel when the pointer enters it or is
 * clicked, and collapses again shortly after the pointer leaves. Entering or clicking calls
 * OpenMenuWithAnimation. Leaving starts a 750 ms timer whose tick calls CloseMenuWithAnimation.
 * Both directions share one storyboard resource, "ExpandMenuStoryBoard": each run rewrites the
 * From and To of its first DoubleAnimation and attaches a Completed handler that removes itself
 * when it runs. The buttons inside the panel are not acted on here; their clicks are passed on to
 * the host as public events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace NeuraviewWPF
{
    public partial class CollapsingMenu : UserControl
    {
        /// <summary>
        /// This is the target value of the expand animation and the start value of the collapse
        /// animation. IsMenuExpanded also uses it as its threshold.
        /// </summary>
        const double fullHeightMenu = 100;
        const int MENU_CLOSE_DELAY = 750; // in millisec

        /// <summary>
        /// Set when the left button is pressed over the control and cleared on mouse leave, so a
        /// release opens the menu only if the press began inside and the pointer never left in
        /// between.
        /// </summary>
        bool _mouseDown = false;
        /// <summary>
        /// The timer is stopped by OpenMenuWithAnimation and disabled by its own tick, so it fires
        /// at most once per mouse leave.
        /// </summary>
        DispatcherTimer _mouseLeaveTimer = new DispatcherTimer();

        
        #region Events

        public event RoutedEventHandler OpenFilesButtonClicked;
        public event RoutedEventHandler NavigateForwardButtonClicked;
        public event RoutedEventHandler NavigateBackwardButtonClicked;
        public event RoutedEventHandler ZoomInButtonClicked;
        public event RoutedEventHandler ZoomOutButtonClicked;
        public event RoutedEventHandler IncreaseAllMaxVisibleYAxisButtonClicked;
        public event RoutedEventHandler DecreaseAllMaxVisibleYAxisButtonClicked;
        public event RoutedEventHandler AboutButtonClicked;
        public event RoutedEventHandler AddEventMarkerClicked;
        public event RoutedEventHandler PreviousEventMarkerClicked;
        public event RoutedEventHandler NextEventMarkerClicked;
        public event RoutedEventHandler SaveEventMarkersClicked;
        public event RoutedEventHandler SplitFilesClicked;
        public event RoutedEventHandler ShowDataDetailsClicked;
        public event RoutedEventHandler GotoTimestampClicked;
        #endregion

        public CollapsingMenu()
        {
            InitializeComponent();

            _mouseLeaveTimer.Interval = new TimeSpan(0, 0, 0, 0, MENU_CLOSE_DELAY);
            _mouseLeaveTimer.Tick += new EventHandler(closeTimer_Tick);
        }

        /// <summary>
        /// Marking the press handled keeps it from bubbling to the controls that contain this menu.
        /// </summary>
        private void CollapsingMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = true;
            e.Handled = true;
        }

        private void CollapsingMenu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_mouseDown) 
                return;

            this.OpenMenuWithAnimation();
            e.Handled = true;
        }

        private void CollapsingMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            _mouseDown = false;
            // The close comes 750 ms later unless the pointer re-enters first, because
            // OpenMenuWithAnimation stops this timer.
            _mouseLeaveTimer.IsEnabled = true;
            _mouseLeaveTimer.Start();
            e.Handled = true;
        }

        private void LayoutRoot_MouseEnter(object sender, MouseEventArgs e)
        {
            this.OpenMenuWithAnimation();
            e.Handled = true;
        }

        void closeTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            // Disabling here turns the repeating DispatcherTimer into a one-shot.
            timer.IsEnabled = false;

            this.CloseMenuWithAnimation();
        }
                
        #region Menu Management

        public void OpenMenuWithAnimation()
        {
            this._mouseLeaveTimer.Stop();
            this._mouseLeaveTimer.IsEnabled = false;

            // A close still animating is cancelled, and the panel opens again from collapsed.
            Storyboard closing = ((Storyboard)this.Resources["ExpandMenuStoryBoard"]);
            // To == 0 means the storyboard was last set up to close. Detaching the collapse
            // handler keeps a close that is still animating from hiding the panel after this
            // reopen begins. After a close has already finished, the branch only collapses a panel
            // that is already collapsed, and the -= has nothing to remove.
            if (((DoubleAnimation)closing.Children[0]).To == 0)
            {
                closing.Completed -= CollapseExpandedMenuAnimationComplete;
                this.CollapseExpandedMenu();
            }

            // If the panel is already visible, nothing restarts, so moving the pointer around
            // inside an open menu does not replay the animation.
            if (this.expandedMenu.Visibility == Visibility.Collapsed)
            {
                this.expandedMenu.Visibility = Visibility.Visible;
                
                Storyboard s = ((Storyboard)this.Resources["ExpandMenuStoryBoard"]);

                // This handler only unsubscribes itself, so repeated opens leave no handlers
                // building up on the shared storyboard.
                s.Completed += new EventHandler(ExpandExpandedMenuAnimationComplete);

                DoubleAnimation da = (DoubleAnimation)s.Children[0];
                da.To = fullHeightMenu;

                // From is set explicitly so the expansion always runs from 0 to 100. A close that
                // was halfway through therefore restarts from 0 instead of from its current value.
                da.From = 0;

                s.Begin();

            }

        }

        void ExpandExpandedMenuAnimationComplete(object sender, EventArgs e)
        {
            Storyboard s = ((Storyboard)this.Resources["ExpandMenuStoryBoard"]);
            s.Completed -= ExpandExpandedMenuAnimationComplete;
        }

        /// <summary>
        /// The panel stays Visible while the animation runs from 100 down to 0. It is hidden only
        /// when the storyboard completes.
        /// </summary>
        public void CloseMenuWithAnimation()
        {
            if (this.expandedMenu.Visibility == Visibility.Visible)
            {
                Storyboard s = ((Storyboard)this.Resources["ExpandMenuStoryBoard"]);

                DoubleAnimation da = (DoubleAnimation)s.Children[0];
                da.From = fullHeightMenu;

                da.To = 0;

                s.Completed += new EventHandler(CollapseExpandedMenuAnimationComplete);
                s.Begin();
            }
        }

        /// <summary>
        /// Runs once a close finishes. It hides the panel and detaches itself so that a later
        /// expand's completion does not hide it again.
        /// </summary>
        void CollapseExpandedMenuAnimationComplete(object sender, EventArgs e)
        {
            this.CollapseExpandedMenu();
            Storyboard s = ((Storyboard)this.Resources["ExpandMenuStoryBoard"]);
            s.Completed -= CollapseExpandedMenuAnimationComplete;
        }

        void CollapseExpandedMenu()
        {
            this.expandedMenu.Visibility = Visibility.Collapsed;
         }

        /// <summary>
        /// This compares the control's laid-out ActualHeight, not the panel's Visibility. A height
        /// of 100 or more gives true, while a value partway through the animation, such as 60,
        /// gives false.
        /// </summary>
        public Boolean IsMenuExpanded()
        {
            return (this.ActualHeight >= fullHeightMenu);
        }

        #endregion Menu Management

       
        #region EventHandlers

        /// <summary>
        /// Each click handler below raises the matching public event, passing on the clicked button
        /// as sender along with the original args. Nothing is raised when no subscriber is
        /// attached.
        /// </summary>
        private void _openFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (OpenFilesButtonClicked != null)
                OpenFilesButtonClicked(sender, e);
        }

        private void _navigateBackBtn_Click(object sender, RoutedEventArgs e)
        {
            if (NavigateBackwardButtonClicked != null)
                NavigateBackwardButtonClicked(sender, e);
        }

        private void _navigateFwdBtn_Click(object sender, RoutedEventArgs e)
        {
            if (NavigateForwardButtonClicked != null)
                NavigateForwardButtonClicked(sender, e);
        }

        private void _zoomOutBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ZoomOutButtonClicked != null)
                ZoomOutButtonClicked(sender, e);
        }

        private void _zoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            if (ZoomInButtonClicked != null)
                ZoomInButtonClicked(sender, e);
        }

        private void _increaseAllMaxVisibleYAxisBtn_Click(object sender, RoutedEventArgs e)
        {
            if (IncreaseAllMaxVisibleYAxisButtonClicked != null)
                IncreaseAllMaxVisibleYAxisButtonClicked(sender, e);
        }

        private void _decreaseAllMaxVisibleYAxisBtn_Click(object sender, RoutedEventArgs e)
        {
            if (DecreaseAllMaxVisibleYAxisButtonClicked != null)
                DecreaseAllMaxVisibleYAxisButtonClicked(sender, e);
        }

        /// <summary>
        /// The three event-marker handlers and the save handler follow the same null-checked
        /// pattern; the host decides what adding, stepping through and saving markers means.
        /// </summary>
        private void _addEventMarker_Click(object sender, RoutedEventArgs e)
        {
            if (this.AddEventMarkerClicked != null)
                AddEventMarkerClicked(sender, e);
        }

        private void _nextEventMarker_Click(object sender, RoutedEventArgs e)
        {
            if (this.NextEventMarkerClicked != null)
                NextEventMarkerClicked(sender, e);
        }

        private void _previousEventMarker_Click(object sender, RoutedEventArgs e)
        {
            if (this.PreviousEventMarkerClicked != null)
                PreviousEventMarkerClicked(sender, e);
        }

        private void _saveEventMarkerButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.SaveEventMarkersClicked != null)
                SaveEventMarkersClicked(sender, e);
        }

        private void _splitFiles_Click(object sender, RoutedEventArgs e)
        {
            if (this.SplitFilesClicked != null)
                SplitFilesClicked(sender, e);
        }

        private void _showDataDetails_Click(object sender, RoutedEventArgs e)
        {
            if (this.ShowDataDetailsClicked != null)
                ShowDataDetailsClicked(sender, e);
        }

        /// <summary>
        /// The braces here are only style; the behaviour matches the other forwarders.
        /// </summary>
        private void _gotoTimestampBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.GotoTimestampClicked != null)
            {
                GotoTimestampClicked(sender, e);
            }
        }
        /// <summary>
        /// The About forwarder is the only one not grouped by feature in this region; order here
        /// has no effect on behaviour.
        /// </summary>
        private void _aboutBoxBtn_Click(object sender, RoutedEventArgs e)
        {
            if (AboutButtonClicked != null)
                AboutButtonClicked(sender, e);
        }
        #endregion EventHandlers

    }
}
