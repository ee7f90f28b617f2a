/*
 * Avalonia window whose constructor only loads the layout from its markup.
 */
using Avalonia.Controls;

namespace PRIVINEX
{
    public partial class InventoryDetails : Window
    {
        public InventoryDetails()
        {
            InitializeComponent();
        }
    }
}
