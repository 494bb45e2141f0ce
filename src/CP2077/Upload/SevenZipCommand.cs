/*
 * Lists archive commands; Add is its only member.
 */
namespace Garnorex.Reporter.CP2077.Upload
{
    internal enum SevenZipCommand
    {
        Add
    }
}
