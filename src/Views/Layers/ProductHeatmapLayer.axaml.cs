/*
 * Avalonia user control whose content comes from its markup.
 */
using Avalonia.Controls;

namespace PRIVINEX.Views.Layers
{
    public partial class ProductHeatmapLayer : UserControl
    {
        public ProductHeatmapLayer()
        {
            // Builds the child controls from the paired AXAML markup.
            InitializeComponent();
        }
    }
}
