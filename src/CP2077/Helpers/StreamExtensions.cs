/*
 * Copies one stream into another in chunks of bufferSize bytes until Read returns zero, leaving
 * both streams open.
 */
using System.IO;

namespace Garnorex.Reporter.CP2077.Helpers
{
    internal static class StreamExtensions
    {
        public static void CopyToNet35(this Stream input, Stream output, int bufferSize)
        {
            var buffer = new byte[bufferSize];
            int read;

            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }
    }
}
