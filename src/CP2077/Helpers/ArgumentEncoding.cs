/*
 * Quotes and escapes strings and joins them with spaces into one Windows command line. An argument
 * is passed unchanged when it is non-empty and has no space, tab, newline, vertical tab or quote,
 * unless force is set. Otherwise it is wrapped in quotes, with backslashes escaped only where they
 * come before a quote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garnorex.Reporter.CP2077.Helpers
{
    internal static class ArgumentEncoding
    {
        public static string EncodeCommandLineArguments(
            IEnumerable<string> arguments,
            bool force = false)
        {
            return string.Join(
                " ",
                arguments
                    .Select(a => EncodeCommandLineArgument(a, force))
                    .ToArray());
        }

        private static string EncodeCommandLineArgument(this string argument, bool force = false)
        {

            if (argument == null)
            {
                throw new ArgumentNullException("argument");
            }

            if (!force && argument.Length > 0 && argument.IndexOfAny(" \t\n\v\"".ToCharArray()) == -1)
            {
                return argument;
            }

            var stringBuilder = new StringBuilder();
            stringBuilder.Append('"');

            // Backslashes are counted, not written, until the next character shows whether they
            // come before a quote.
            int numberBackslashes = 0;

            foreach (char chr in argument)
            {
                switch (chr)
                {
                    case '\\':
                        numberBackslashes++;
                        continue;

                    case '"':

                        // Example: a\"b has one backslash before a quote, so three backslashes are
                        // written, giving "a\\\"b".
                        stringBuilder.Append('\\', (numberBackslashes * 2) + 1);
                        stringBuilder.Append(chr);

                        break;

                    default:

                        stringBuilder.Append('\\', numberBackslashes);
                        stringBuilder.Append(chr);

                        break;
                }

                numberBackslashes = 0;
            }

            // Trailing backslashes are doubled so the closing quote is not read as escaped.
            stringBuilder.Append('\\', numberBackslashes * 2);
            stringBuilder.Append('"');

            return stringBuilder.ToString();
        }
    }
}
