/*
 * The views CharmBar.AddCharm makes for a CharmItem: its icon, or its text when it has none, its
 * tool tip and its command. The toggle kind checks and unchecks instead.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Cyriza
{
    public class CharmItemView : Button
    {
        public CharmItemView(CharmItem item)
        {
            Content = CharmContent(item);
            ToolTip = item.ToolTip;
            if (item.CommandBinding != null)
            {
                Command = item.CommandBinding.Command;
            }
        }

        /// <summary>
        /// The icon as an image, or the text description when there is no icon.
        /// </summary>
        internal static object CharmContent(CharmItem item)
        {
            if (item.Icon != null)
            {
                return new Image { Source = item.Icon };
            }
            return item.TextDescription;
        }
    }

    public class CharmToggleItemView : ToggleButton
    {
        public CharmToggleItemView(CharmItem item)
        {
            Content = CharmItemView.CharmContent(item);
            ToolTip = item.ToolTip;
        }
    }
}
