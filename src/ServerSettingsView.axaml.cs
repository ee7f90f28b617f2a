/*
 * Code-behind for the server settings window; its constructor loads the window's markup.
 */
using Avalonia.Controls;

namespace PRIVINEX
{
    public partial class ServerSettingsView : Window
    {
        public ServerSettingsView()
        {
            InitializeComponent();
        }
    }
}
