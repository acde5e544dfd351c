using System.Windows;

namespace SerenityCompanion
{
    /// <summary>
    /// The credentials and their commands, bound to CredentialManagerViewModel.
    /// </summary>
    public partial class CredentialManagerWindow : Window
    {
        public CredentialManagerWindow()
        {
            InitializeComponent();
        }
    }
}
