using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Cyriza
{
    #region Data Model

    public class CharmItem
    {
        // Text description for this charm.  This is the only property that
        // must be specified.
        public string TextDescription { get; set; }

        // Optional hotkey to automatically invoke this charm's command.
        public KeyGesture HotKey { get; set; }

        // Icon to display for this charm.  This is optional;  if not supplied,
        // then only the text description will be used in the UI.
        public ImageSource Icon { get; set; }

        // Whether this charm is a toggle item, that is, it does not issue
        // a command when clicked, but just toggles a 'checked' state.
        public bool IsToggleButton { get; set; }

        // The CommandBinding to associate with this charm.
        public CommandBinding CommandBinding { get; set; }

        /// <summary>
        /// Returns text to be used as the tool tip for this item
        /// </summary>
        public string ToolTip
        {
            get
            {
                // Starts empty so the length test below holds when HotKey is null.
                string hotKeyString = "";
                if (HotKey != null)
                {
                    hotKeyString = HotKey.DisplayString;
                }
                // With no hot key, or one whose display string is empty, the tool tip is the bare
                // description; otherwise the display string is appended in parentheses, e.g. "Save
                // (Ctrl+S)".
                return TextDescription + ((hotKeyString.Length > 0) ? " (" + hotKeyString + ")" : "");
            }
        }
    }

    #endregion

    //-------------------------------------------------------
    //
    //  Class:  CharmBar (UserControl)
    //
    /// <summary>
    /// This control displays a small, vertical "charm" bar on the right edge 
    /// of a window or element.  The bar can be expanded to reveal a set of
    /// "charms" which are intended to be somewhat like commands.
    /// 
    /// The bar itself can be optionally pinned.  When pinned, the bar will not
    /// expand or collapse.
    /// </summary>
    //
    //-------------------------------------------------------
    public partial class CharmBar : UserControl
    {
        public CharmBar()
        {
            this.InitializeComponent();

            // A new bar starts unpinned, so Expand and Collapse take effect until PinCharmBar is
            // called.
            this.isPinned = false;
        }


        /// <summary>
        /// While pinned, Expand and Collapse do nothing, so the bar keeps whatever state it had
        /// when pinned.
        /// </summary>
        public void PinCharmBar()
        {
            this.isPinned = true;
        }


        public void UnpinCharmBar()
        {
            this.isPinned = false;
        }


        //-------------------------------------------------------
        //
        //  Public Methods
        //
        //-------------------------------------------------------

        #region Public Methods

        /// <summary>
        /// Add a charm to the charm bar, once its command binding has been
        /// added to the active window.
        /// </summary>
        public void AddCharm(CharmItem newCharm)
        {
            // The toggle flag alone picks the view type; each charm becomes exactly one child of
            // the stack, in the order added, and adding the same item twice shows it twice.
            if (newCharm.IsToggleButton)
            {
                CharmToggleItemView itemView = new CharmToggleItemView(newCharm);
                _charmBarStack.Children.Add(itemView);
            }
            else
            {
                CharmItemView itemView = new CharmItemView(newCharm);
                _charmBarStack.Children.Add(itemView);
            }
        }


        /// <summary>
        /// Expands the charm bar using its pre-configured animation (or not).
        /// </summary>
        public void Expand()
        {
            // We are only expanding if we're not already pinned.
            if (!this.isPinned)
            {
                // The storyboard is looked up by key; if the resource is missing or not a
                // Storyboard, the cast throws.
                Storyboard expandCharmBar = (Storyboard)this.Resources["CharmBarExpandStoryboard"];
                this.BeginStoryboard(expandCharmBar);
            }
        }


        /// <summary>
        /// Collapses the charm bar using its pre-configured animation (or not).
        /// </summary>
        public void Collapse()
        {
            // We are only collapsing if we're not pinned.
            if (!this.isPinned)
            {
                // Same lookup rule as in Expand, using the collapse key.
                Storyboard collapseCharmBar = (Storyboard)this.Resources["CharmBarCollapseStoryboard"];
                this.BeginStoryboard(collapseCharmBar);
            }
        }

        #endregion


        //-------------------------------------------------------
        //
        //  Private Variables
        //
        //-------------------------------------------------------

        #region Private Variables

        // Whether this charm bar is currently pinned or not
        private bool isPinned;

        #endregion
    }
}
