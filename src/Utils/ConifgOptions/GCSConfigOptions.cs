namespace e_signature_dotnet.src.Utils.ConifgOptions
{
    /// <summary>
    /// Bound from the "GCSConfigOptions" configuration section.
    /// </summary>
    public class GCSConfigOptions
    {
        /// <summary>
        /// The private bucket every file is stored in; reached only through signed URLs.
        /// </summary>
        public string? GoogleCloudStorageBucketName { get; set; }

        /// <summary>
        /// The publicly readable bucket used for images put in e-mails (logos).
        /// </summary>
        public string? GoogleCloudStoragePublicBucketName { get; set; }

        /// <summary>
        /// JSON API base URI given to the storage client, e.g. "https://storage.googleapis.com/storage/v1/".
        /// Empty uses the client's default.
        /// </summary>
        public string? BaseUri { get; set; }

        /// <summary>
        /// Scheme, host and port of signed URLs and public object URLs, e.g. "https://storage.googleapis.com".
        /// </summary>
        public string ObjectUrlBase { get; set; } = "https://storage.googleapis.com";

        /// <summary>
        /// Path of the service account JSON key used by the client and to sign URLs.
        /// </summary>
        public string? CredentialFile { get; set; }
    }
}
