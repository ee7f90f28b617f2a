/*
 * Avalonia user control whose code-behind only loads its XAML layout.
 */
using Avalonia.Controls;

namespace PRIVINEX.Views.Layers
{
    public partial class ColumnFlagLayer : UserControl
    {
        public ColumnFlagLayer()
        {
            // Controls declared in the markup exist only after this call.
            InitializeComponent();
        }
    }
}
