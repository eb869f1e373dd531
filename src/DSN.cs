using System;

/// <summary>
/// A Sentry DSN, "scheme://public:secret@host[:port][/path]/project". The events of the project
/// are posted to SentryURI, "scheme://host[:port][/path]/api/project/store/", signed with the
/// public key.
/// </summary>
internal class DSN
{
    public DSN(string dsn)
    {
        var uri = new Uri(dsn);

        // The user info is "public:secret"; only the public key goes into the auth header.
        var keys = uri.UserInfo.Split(':');
        this.PublicKey = Uri.UnescapeDataString(keys[0]);

        var path = uri.AbsolutePath.TrimEnd('/');
        var lastSlash = path.LastIndexOf('/');
        this.ProjectID = path.Substring(lastSlash + 1);
        var prefix = path.Substring(0, lastSlash);

        this.SentryURI = string.Format("{0}://{1}{2}/api/{3}/store/", uri.Scheme, uri.Authority, prefix, this.ProjectID);
    }

    public string ProjectID { get; private set; }

    public string PublicKey { get; private set; }

    public string SentryURI { get; private set; }
}
