using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Cyriza
{
    /// <summary>
    /// Button which contains a popup that is automatically opened
    /// when the user mouses over the button and automatically closes when
    /// the user mouses out.
    /// </summary>
    public class PopupButton : Button
    {
        /// <summary>
        /// Both delays are in milliseconds.
        /// </summary>
        private const int POPUP_CLOSE_POLL_DELAY = 250;
        private const int POPUP_CLICK_PROTECTION_TIME = 500;

        public static readonly DependencyProperty
            PopupControlProperty =
            DependencyProperty.Register(
                "PopupControl",
                typeof(Popup),
                typeof(PopupButton));

        public Popup PopupControl
        {
            get { return (Popup) GetValue(PopupControlProperty); }
            set { SetValue(PopupControlProperty, value); }
        }


        public static readonly DependencyProperty 
			PopupClosePollDelayProperty =
			DependencyProperty.Register (
				"PopupClosePollDelay",
				typeof (int),
				typeof (PopupButton),
				new FrameworkPropertyMetadata (
					POPUP_CLOSE_POLL_DELAY,
					new PropertyChangedCallback(
						delegate(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
						{
							PopupButton button = dependencyObject as PopupButton;
							if (button != null)
							{
								// Stopping and restoring the enabled state applies the new
								// interval without starting a stopped timer.
								bool wasEnabled = button._popupClosePollTimer.IsEnabled;
								button._popupClosePollTimer.Stop();
								button._popupClosePollTimer.Interval = new TimeSpan(0, 0, 0, 0, button.PopupClosePollDelay);
								button._popupClosePollTimer.IsEnabled = wasEnabled;
							}
						}
					)
				)
			);
        public int PopupClosePollDelay
        {
			get {return (int)GetValue (PopupClosePollDelayProperty);}
			set {SetValue (PopupClosePollDelayProperty, value);}
        }


		
		public static readonly DependencyProperty
			PopupClickProtectionTimeProperty = 
			DependencyProperty.Register (
				"PopupClickProtectionTime",
				typeof (int),
				typeof (PopupButton),
				new FrameworkPropertyMetadata (
					POPUP_CLICK_PROTECTION_TIME,
					new PropertyChangedCallback (
						delegate (DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
						{
							PopupButton button = dependencyObject as PopupButton;
							if (button != null)
							{
								// Same interval update pattern as the close poll timer.
								bool wasEnabled = button._popupClickProtectionTimer.IsEnabled;
								button._popupClickProtectionTimer.Stop ();
								button._popupClickProtectionTimer.Interval = new TimeSpan (0, 0, 0, 0, button.PopupClickProtectionTime);
								button._popupClickProtectionTimer.IsEnabled = wasEnabled;
							}
						}
					)
				)
			);
        public int PopupClickProtectionTime
        {
			get {return (int)GetValue (PopupClickProtectionTimeProperty);}
			set {SetValue (PopupClickProtectionTimeProperty, value);}
        }
		
		//-------------------------------------------------------
		//
		//  Constructors
		//
		//-------------------------------------------------------

		#region Constructors

		/// <summary>
		///     Constructor.
		/// </summary>
		public PopupButton()
		{
			_popupClosePollTimer.Tick += this.closeTimer_Tick;
			_popupClosePollTimer.Interval = new TimeSpan(0, 0, 0, 0, PopupClosePollDelay);

			_popupClickProtectionTimer.Tick += this.clickProtectionTimer_Tick;
			_popupClickProtectionTimer.Interval = new TimeSpan (0, 0, 0, 0, PopupClickProtectionTime);

			// Implement handler when the button's visibility changes, because if the button itself is not
			// visible then the popup's state should be changed to closed if it was open.
			this.IsVisibleChanged += this.PopupButton_IsVisibleChanged;
		}
		

		#endregion
		
		#region Events
		
		private void closeTimer_Tick (object sender, EventArgs e)
		{
			DispatcherTimer timer = (DispatcherTimer) sender;

			// The popup stays open while the mouse or keyboard focus is inside it; the timer polls
			// again one interval later.
			if (PopupControl.IsMouseOver || PopupControl.IsKeyboardFocusWithin)
			{
				timer.Start();
			}
			else
			{
				timer.IsEnabled = false;
				PopupControl.IsOpen = false;
			}
		}
		
		private void clickProtectionTimer_Tick (object sender, EventArgs e)
		{
			DispatcherTimer timer = (DispatcherTimer) sender;
			
			timer.Stop ();
		}
		
		private void PopupButton_IsVisibleChanged (object sender, DependencyPropertyChangedEventArgs e)
		{
			// If the button is becoming invisible, then we need to make the popup not visible, either.
			if (!(bool) e.NewValue && (PopupControl != null))
			{
				this.PopupControl.IsOpen = false;
			}
		}
		
		#region Overrides
		
		protected override void OnMouseEnter (MouseEventArgs e)
		{
			base.OnMouseEnter (e);
			
			if (PopupControl != null)
			{
				// For this interval after hover opens the popup, clicks do not toggle it, so a
				// click right after entering does not close it again. A close poll still pending
				// from the last leave is stopped, so it cannot close the popup under the pointer.
				_popupClosePollTimer.Stop ();
				_popupClickProtectionTimer.Start ();
				PopupControl.IsOpen = true;
			}
		}
		
		protected override void OnMouseLeave (MouseEventArgs e)
		{
			base.OnMouseLeave (e);
			
			if (PopupControl != null)
			{
				// Leaving ends the protection window and starts polling for close instead of
				// closing at once.
				_popupClickProtectionTimer.Stop ();
				_popupClosePollTimer.Start();
			}
		}
		
		protected override void OnClick ()
		{
			base.OnClick ();
			
			if (PopupControl != null &&
				!_popupClickProtectionTimer.IsEnabled)
			{
				// Outside the protection window a click toggles the popup.
				PopupControl.IsOpen = !PopupControl.IsOpen;
			}
		}

		#endregion

		#endregion


		//-------------------------------------------------------
		//
		//  Private Variables
		//
		//-------------------------------------------------------

		#region Private Variables

		private DispatcherTimer 	_popupClosePollTimer = new DispatcherTimer();					// Amount of time to check how soon to close the popup.
		private DispatcherTimer 	_popupClickProtectionTimer = new DispatcherTimer();				// Amount of time to protect from opening/closing the popup erroneously.
			
		#endregion
    }
}
