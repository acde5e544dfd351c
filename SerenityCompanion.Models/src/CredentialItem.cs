namespace SerenityCompanion.Models
{
    /// <summary>
    /// One stored credential in the credential manager; the password stays encrypted.
    /// </summary>
    public class CredentialItem
    {
        public string Id { get; set; }
        public string Provider { get; set; }
        public string Username { get; set; }
        public byte[] Password { get; set; }
    }

    /// <summary>
    /// Asks the card for one credential, encrypted to the given public key (its modulus).
    /// </summary>
    public class GetCredentialModel
    {
        public byte[] publicKey { get; set; }
        public string resourceId { get; set; }
    }

    public enum CredentialManagerActionType
    {
        Add,
        Edit
    }
}
