using System.Windows;

namespace SerenityCompanion
{
    /// <summary>
    /// The add or edit dialog, bound to AddCredentialViewModel; the view model closes it.
    /// </summary>
    public partial class AddCredentialWindow : Window
    {
        public AddCredentialWindow()
        {
            InitializeComponent();
        }
    }
}
