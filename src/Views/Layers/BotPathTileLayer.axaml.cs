/*
 * Avalonia user control code-behind whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace PRIVINEX.Views.Layers;

/// <summary>
/// 机器人路径贴图层 - 显示机器人路径经过的格子
/// </summary>
public partial class BotPathTileLayer : UserControl
{
    public BotPathTileLayer()
    {
        InitializeComponent();
    }
}
