/*
 * Builds the Sentry authentication header text from the DSN's public key and the current UTC time.
 */
using System;

internal static class PacketBuilder
{
    public static string CreateAuthenticationHeader(DSN dsn)
    {
        // organize our authentication information
        var header = string.Empty;
        header += "Sentry sentry_version=2.0";
        // Whole seconds since the Unix epoch; the long cast drops the fraction, so 1.7 seconds
        // becomes 1.
        header += ", sentry_timestamp=" + (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        header += ", sentry_key=" + dsn.PublicKey;
        header += ", sentry_client=SharpRaven/1.0";

        return header;
    }
}
