namespace Garnorex.Reporter.CP2077.Upload
{
    /// <summary>
    /// Gives a pre-signed URL that one archive can be uploaded to.
    /// </summary>
    internal interface IPreSignedUploadRequestService
    {
        string RequestUploadUrl(string clientId, string productId, string fileName);
    }
}
