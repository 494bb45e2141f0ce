using Garnorex.Reporter.CP2077.Properties;

namespace Garnorex.Reporter.CP2077.Upload
{
    /// <summary>
    /// The upload request service's address, from the UploadRequestServiceUrl setting.
    /// </summary>
    internal class PreSignedUploadRequestServiceOptions
    {
        public string ServiceUrl { get; } = Settings.Default.UploadRequestServiceUrl;
    }
}
