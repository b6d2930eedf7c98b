/*
 * Accepts a subdomain only when it is non-null and made solely of ASCII letters, digits and
 * hyphens.
 */
using System.Text.RegularExpressions;

namespace CyveTor.Server.Plugins.Scoro.Settings;

public static partial class SubDomainValidator
{
    public static bool IsValid(string? subDomain)
    {
        return subDomain != null && SubDomainRegex().IsMatch(subDomain);
    }

    /// <summary>
    /// \z rejects a trailing newline that $ would allow, and + rejects the empty string.
    /// </summary>
    [GeneratedRegex("^[A-Za-z0-9-]+\\z")]
    private static partial Regex SubDomainRegex();
}
