using System.Text.Json.Serialization;

namespace e_signature_dotnet.Utils
{
    /// <summary>
    /// Defaults describe success, with status 200 and an empty message. Data carries [JsonIgnore],
    /// so System.Text.Json leaves it out of serialized output.
    /// </summary>
    public class ResponseType
    {
        public string? Token { get; set; }
        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        public int StatusCode { get; set; } = StatusCodes.Status200OK;

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the Data
        /// </summary>
        [JsonIgnore]
        public object Data { get; set; } = new object();
    }
}
