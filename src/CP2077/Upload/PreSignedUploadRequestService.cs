/*
 * Asks an HTTP service for an upload URL. RequestUploadUrl serializes an UploadRequest as the JSON
 * body of a POST to the configured address, then deserializes the reply into UploadRequestAnswer.
 * The two DataContract classes fix the JSON names on both sides.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace Garnorex.Reporter.CP2077.Upload
{
    /// <summary>
    /// POSTs {"ClientId", "ProductId", "FileName"} to the service and reads {"Url"} from its
    /// answer. Any answer but 200 throws.
    /// </summary>
    internal class PreSignedUploadRequestService : IPreSignedUploadRequestService
    {
        private readonly PreSignedUploadRequestServiceOptions _options;

        public PreSignedUploadRequestService(PreSignedUploadRequestServiceOptions options)
        {
            _options = options;
        }

        public string RequestUploadUrl(string clientId, string productId, string fileName)
        {
            var request = (HttpWebRequest) WebRequest.Create(_options.ServiceUrl);
            request.Method = "POST";
            request.ContentType = "application/json";

            // The body must be written and its stream closed before GetResponse sends the request.
            using (var requestStream = request.GetRequestStream())
            {
                new DataContractJsonSerializer(typeof(UploadRequest)).WriteObject(requestStream, new UploadRequest
                {
                    ClientId = clientId,
                    ProductId = productId,
                    FileName = fileName
                });
            }

            // GetResponse itself throws WebException for 4xx and 5xx answers, so the check below
            // only sees other codes such as 204.
            using (var response = (HttpWebResponse) request.GetResponse())
            using (var responseStream = response.GetResponseStream())
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new WebException($"The upload request service answered {(int) response.StatusCode}.");
                }

                // A reply without a Url member gives null rather than an error.
                return ((UploadRequestAnswer) new DataContractJsonSerializer(typeof(UploadRequestAnswer))
                    .ReadObject(responseStream)).Url;
            }
        }
    }

    /// <summary>
    /// Only [DataMember] properties are written, under their property names.
    /// </summary>
    [DataContract]
    internal class UploadRequest
    {
        [DataMember]
        public string ClientId { get; set; }

        [DataMember]
        public string ProductId { get; set; }

        [DataMember]
        public string FileName { get; set; }
    }

    [DataContract]
    internal class UploadRequestAnswer
    {
        [DataMember]
        public string Url { get; set; }
    }
}
