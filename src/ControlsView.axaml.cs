/*
 * A window with no logic beyond loading its markup layout.
 */
using Avalonia.Controls;

namespace PRIVINEX;
public partial class ControlsView : Window {
    public ControlsView() {
        // Builds the controls declared in the paired markup file.
        InitializeComponent();
    }
}
