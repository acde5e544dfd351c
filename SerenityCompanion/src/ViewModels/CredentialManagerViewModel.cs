/*
 * Lists stored credentials and copies a chosen credential's username, provider or password to the
 * clipboard, or opens its provider in the browser. Requests and replies travel through the Prism
 * event aggregator. The constructor asks for the credential list. A password copy publishes a
 * fresh RSA modulus with the credential's Id, then waits for GetCredentialResponseEvent to bring
 * back the password encrypted to that key. The private half of the key pair stays in
 * windowsCredentialsRsa between the request and the reply.
 */
using Prism.Commands;
using Prism.Events;
using SerenityCompanion.Events;
using SerenityCompanion.Models;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using DorlaDex.Common.Utilities;

namespace SerenityCompanion.ViewModels
{
    public class CredentialManagerViewModel : BaseViewModel
    {
        private readonly IEventAggregator eventAggregator;
        private readonly ILogger Logger;

        // Client side RSA
        private RSAParameters windowsCredentialsRsa;
        /// <summary>
        /// 1536 bits gives a 192-byte modulus; with OAEP SHA-1 padding the largest plaintext is 192
        /// − 2×20 − 2 = 150 bytes, which bounds the password length that can come back.
        /// </summary>
        private int windowsCredentialsRsaKeySize = 1536;

        private ObservableCollection<CredentialItem> _credentialItems;
        public ObservableCollection<CredentialItem> CredentialItems
        {
            get { return _credentialItems; }
            set { SetProperty(ref _credentialItems, value); }
        }

        public CredentialItem SelectedCredentialItem { get; set; }

        public DelegateCommand<CredentialItem> CopyUsernameDelegateCommand { get; private set; }
        public DelegateCommand<CredentialItem> CopyPasswordDelegateCommand { get; private set; }
        public DelegateCommand<CredentialItem> OpenProviderDelegateCommand { get; private set; }
        public DelegateCommand<CredentialItem> CopyProviderDelegateCommand { get; private set; }
        public DelegateCommand AddCredentialDelegateCommand { get; private set; }
        public DelegateCommand<CredentialItem> EditCredentialDelegateCommand { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public CredentialManagerViewModel(IEventAggregator ea, ILogger logger)
        {

            eventAggregator = ea;
            Logger = logger;
            eventAggregator.GetEvent<GetCredentialListResponseEvent>().Subscribe(OnGetCredentialListResponse);
            eventAggregator.GetEvent<GetCredentialResponseEvent>().Subscribe(OnGetCredentialResponse);

            CredentialItems = new ObservableCollection<CredentialItem>();

            CredentialItems.Add(new CredentialItem() { Provider = "ad.example", Username = "sample.user", Password = new byte[] { } });

            CopyUsernameDelegateCommand = new DelegateCommand<CredentialItem>(CopyUsernameCommand);
            CopyPasswordDelegateCommand = new DelegateCommand<CredentialItem>(CopyPasswordCommand);
            OpenProviderDelegateCommand = new DelegateCommand<CredentialItem>(OpenProviderCommand);
            CopyProviderDelegateCommand = new DelegateCommand<CredentialItem>(CopyProviderCommand);
            AddCredentialDelegateCommand = new DelegateCommand(AddCredentialCommand);
            EditCredentialDelegateCommand = new DelegateCommand<CredentialItem>(EditCredentialCommand);

            // Asks for the full credential list as soon as the view model exists;
            // MainWindowViewModel's handler sends that request to whatever device address it
            // currently holds.
            eventAggregator.GetEvent<GetCredentialListEvent>().Publish();
        }

        private void OnGetCredentialListResponse()
        {

        }

        /// <summary>
        /// Decrypts with the private parameters saved by the latest CopyPasswordCommand. An empty
        /// payload, a missing private key or a decrypt failure is only logged and leaves decrypted
        /// null, so the clipboard is untouched. A decrypt failure can come, for example, from a
        /// reply encrypted to an older key after a newer copy request replaced it.
        /// </summary>
        private void OnGetCredentialResponse(byte[] encryptedWithPublic)
        {
            byte[] decrypted = null;

            try
            {
                if(encryptedWithPublic.Length > 0)
                {
                    // D is set only after CopyPasswordCommand has exported a full key pair; before
                    // any copy request the struct is default and D is null.
                    if(windowsCredentialsRsa.D != null)
                    {
                        Logger.Info("Decrypting password with private key");

                        // A new provider is built from the stored parameters because the one that
                        // generated them was disposed at the end of CopyPasswordCommand's using
                        // block.
                        using (RSACryptoServiceProvider rsaForDecryption = new RSACryptoServiceProvider(windowsCredentialsRsaKeySize))
                        {
                            rsaForDecryption.ImportParameters(windowsCredentialsRsa);
                            decrypted = rsaForDecryption.Decrypt(encryptedWithPublic, RSAEncryptionPadding.OaepSHA1);
                        }
                    } else
                    {
                        Logger.Error("Windows Credentials Private Key is null");
                    }
                }
                else
                {
                    Logger.Error("Encrypted password is empty");
                }

            } catch (Exception e)
            {
                Logger.Error("GetWindowsCredentialsResponse RSA Decrypt with Private Key Exception " + e.Message);
            }

            if (decrypted != null)
            {
                // Encoding.Default is UTF-8 on .NET Core and later, so the decrypted bytes are
                // read as UTF-8 text. The response arrives on the transport's thread, and the
                // clipboard takes it on the UI thread.
                var password = System.Text.Encoding.Default.GetString(decrypted);
                Application.Current?.Dispatcher.BeginInvoke(() => Clipboard.SetText(password));
            }
        }

        /// <summary>
        /// Copy Username Command
        /// </summary>
        private void CopyUsernameCommand(CredentialItem credentialItem)
        {
            if (credentialItem != null)
            {
                Clipboard.SetText(credentialItem.Username);
            }
        }

        /// <summary>
        /// Copy Password Command
        /// </summary>
        private void CopyPasswordCommand(CredentialItem credentialItem)
        {
            // Each call makes a new key pair and overwrites the previous parameters, so only the
            // reply to the most recent request can be decrypted.
            if (credentialItem != null)
            {

                // Generate an RSA Key to encrypt password on the way back
                using (RSACryptoServiceProvider rsaSend = new RSACryptoServiceProvider(windowsCredentialsRsaKeySize))
                {
                    // Save the RSA parameters 
                    windowsCredentialsRsa = rsaSend.ExportParameters(true);
                }
                // Only the modulus is placed in the request; the private parameters, including D,
                // stay in windowsCredentialsRsa for OnGetCredentialResponse.
                byte[] modulus = windowsCredentialsRsa.Modulus;

                var getCredentialModel = new GetCredentialModel()
                {
                    publicKey = modulus,
                    resourceId = credentialItem.Id
                };

                eventAggregator.GetEvent<GetCredentialEvent>().Publish(getCredentialModel);
            }
        }

        /// <summary>
        /// Open Provider Command
        /// </summary>
        private void OpenProviderCommand(CredentialItem credentialItem)
        {
            if (credentialItem == null || string.IsNullOrWhiteSpace(credentialItem.Provider))
                return;

            // Only absolute http(s) URIs are handed to the shell.
            if (!Uri.TryCreate(credentialItem.Provider, UriKind.Absolute, out Uri? providerUri) ||
                (providerUri.Scheme != Uri.UriSchemeHttp && providerUri.Scheme != Uri.UriSchemeHttps))
            {
                Logger.Error("OpenProvider blocked: '" + credentialItem.Provider + "' is not an absolute http(s) URI.");
                return;
            }

            Process.Start(new ProcessStartInfo(providerUri.AbsoluteUri) { UseShellExecute = true });
        }

        /// <summary>
        /// Copy Provider Command
        /// </summary>
        private void CopyProviderCommand(CredentialItem credentialItem)
        {
            if (credentialItem != null)
            {
                Clipboard.SetText(credentialItem.Provider);
            }
        }

        /// <summary>
        /// Add Credential Command
        /// </summary>
        private void AddCredentialCommand()
        {
            // Only publishes the Add action; whatever subscribes to CredentialManagerActionEvent
            // decides how the add dialog is shown.
            eventAggregator.GetEvent<CredentialManagerActionEvent>().Publish(CredentialManagerActionType.Add);
        }

        /// <summary>
        /// Edit Credential Command
        /// </summary>
        private void EditCredentialCommand(CredentialItem credentialItem)
        {
        }
    }
}
