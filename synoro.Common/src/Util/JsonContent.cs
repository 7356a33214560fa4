using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Synoro.Products.Common.Util
{
    /// <summary>
    /// HTTP content holding a value serialized as JSON.
    /// </summary>
    public class JsonContent : HttpContent
    {
        /// <summary>
        /// The serialized content.
        /// </summary>
        private readonly MemoryStream mStream = new MemoryStream();

        /// <summary>
        /// Initializes a new instance of the <see cref="JsonContent" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="preserveObjects">if set to <c>true</c> object references are preserved.</param>
        public JsonContent(object value, bool preserveObjects)
        {
            // With preserved references, repeated objects are written once with an id and later
            // referenced, which the receiver must understand.
            var serialized = JsonConvert.SerializeObject(value, Formatting.None, new JsonSerializerSettings
            {
                PreserveReferencesHandling = preserveObjects
                    ? PreserveReferencesHandling.Objects
                    : PreserveReferencesHandling.None,
                Formatting = Formatting.None
            });
            Headers.ContentType = new MediaTypeHeaderValue("application/json");
            // The whole body is encoded as UTF-8 up front, so the length is known before sending.
            mStream = new MemoryStream(Encoding.UTF8.GetBytes(serialized));
            mStream.Position = 0;
        }

        /// <summary>
        /// When implemented in a derived class, serializes the content's bytes into a stream.
        /// </summary>
        /// <param name="stream">The target stream.</param>
        /// <param name="context">Information about the transport layer.</param>
        /// <returns>
        /// A task that complets when the serialization is done.
        /// </returns>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
        {
            // The stream is not rewound after copying, so the content is meant to be sent once.
            return mStream.CopyToAsync(stream);
        }

        /// <summary>
        /// When implemented in a derived class, computes the length of the bytes of the overridden <see cref="M:System.Net.Http.HttpContent.SerializeToStreamAsync(System.IO.Stream,System.Net.TransportContext)" /> method.
        /// </summary>
        /// <param name="length">The length of the bytes.</param>
        /// <returns>
        /// true, if the length could be computed. Otherwise false.
        /// </returns>
        protected override bool TryComputeLength(out long length)
        {
            // The length is always known, so a Content-Length header can be sent instead of
            // chunked transfer.
            length = mStream.Length;

            return true;
        }
    }
}
