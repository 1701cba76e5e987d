using System;
using System.Globalization;

namespace App {

    /// <summary>
    /// Resolves the program's hidden strings by number. The string table itself is not part of
    /// the source, so every lookup answers a marker made from the number alone ("#6291"); no text
    /// is decoded here.
    /// </summary>
    internal static class StringLookup {

        internal static string Get(int id) {
            return "#" + id.ToString(CultureInfo.InvariantCulture);
        }

        internal static string GetString(int id) {
            return Get(id);
        }

        internal static string SafeString(int id) {
            return Get(id);
        }

        internal static string c7471228cff18e4396d62cfe6abadbc18(int id) {
            return Get(id);
        }
    }

    /// <summary>
    /// The localized hidden strings; answers the same number markers as StringLookup.
    /// </summary>
    internal static class Localizer {

        internal static string GetString(int id) {
            return StringLookup.Get(id);
        }
    }
}
