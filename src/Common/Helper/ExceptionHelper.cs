/*
 * Prints an exception's full ToString text, prefixed ERROR:, to standard error.
 */
using System;

namespace Common.Helper
{
    public static class ExceptionHelper
    {
        public static void Error(this Exception ex)
        {
            Console.Error.WriteLine($"ERROR: {ex}");
        }
    }
}
