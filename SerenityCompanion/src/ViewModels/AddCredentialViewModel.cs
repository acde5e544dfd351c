/*
 * Backs a dialog that shows a credential's provider and username for adding or editing it, and
 * closes with true on save and false on cancel. The caller sets credentialItem and then calls
 * Init, which loads the fields from it. Cancel clears credentialItem, so the caller sees null
 * afterwards.
 */
using Prism.Commands;
using Prism.Events;
using SerenityCompanion.Events;
using SerenityCompanion.Models;
using System.Windows;

namespace SerenityCompanion.ViewModels
{
    public class AddCredentialViewModel : BaseViewModel
    {
        public DelegateCommand SaveDelegateCommand { get; private set; }
        public DelegateCommand CancelDelegateCommand { get; private set; }

        public CredentialItem credentialItem { get; set; }

        private bool _editMode;
        public bool EditMode
        {
            get { return _editMode; }
            set { SetProperty(ref _editMode, value); }
        }

        private string _provider;
        public string Provider
        {
            get { return _provider; }
            set { SetProperty(ref _provider, value); }
        }

        private string _username;
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AddCredentialViewModel()
        {
            SaveDelegateCommand = new DelegateCommand(SaveCommand);
            CancelDelegateCommand = new DelegateCommand(CancelCommand);
        }

        public void Init()
        {
            // Both fields are reset first, so that when credentialItem is null, values left from
            // an earlier use of this instance do not carry over.
            Provider = "";
            Username = "";

            if(credentialItem != null)
            {
                Provider = credentialItem.Provider;
                Username = credentialItem.Username;
            }
        }

        /// <summary>
        /// Save Command
        /// </summary>
        private void SaveCommand()
        {
            // Save leaves credentialItem as it was and does not copy the edited Provider and
            // Username into it; only the close result differs from Cancel.
            OnRequestClose(true);
        }

        /// <summary>
        /// Cancel Command
        /// </summary>
        private void CancelCommand()
        {
            credentialItem = null;
            OnRequestClose(false);
        }
    }
}
