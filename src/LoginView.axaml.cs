/*
 * Code-behind for a login window, where the view-model constructor lets the view model close the
 * window and focuses the username field once it opens. Pressing Enter runs the view model's login
 * command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using PRIVINEX.ViewModels;
using System;

namespace PRIVINEX
{
    public partial class LoginView : Window
    {
        public LoginView()
        {
            InitializeComponent();
        }

        public LoginView(MainWindowViewModel viewModel)
        {
            DataContext = viewModel;
            viewModel.CloseAction = () => Close();
            this.Opened += OnWindowOpened;
            InitializeComponent();
        }

        private void Window_KeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter does nothing unless the DataContext is a MainWindowViewModel whose login
                // command currently allows execution.
                if (DataContext is MainWindowViewModel viewModel && viewModel.LoginCommand.CanExecute(null))
                {
                    viewModel.LoginCommand.Execute(null);
                }
            }
        }

        private void OnWindowOpened(object? sender, EventArgs e)
        {
            UsernameField.Focus();
        }
    }
}
