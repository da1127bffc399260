using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using ScomberWPF.Properties;
using ScomberWPF.twitter;
using Xunit;

[Collection("api")]
public class SignatureTests
{
    readonly Api api;

    public SignatureTests(Api api) { this.api = api; }

    [Fact]
    public void the_base_string_encodes_each_pair_and_then_the_joined_pairs()
    {
        // Worked example: the sorted pairs give a=%C3%A9%25 and b=a%20b, since é is the UTF-8
        // bytes C3 A9 and % becomes %25. The joined "a=…&b=…" is then encoded again, turning %
        // into %25, = into %3D and & into %26.
        var ps = new SortedDictionary<string, string> { { "b", "a b" }, { "a", "\u00e9%" } };
        Assert.Equal("POST&http%3A%2F%2Fexample.com%2Fr&a%3D%25C3%25A9%2525%26b%3Da%2520b",
            Signature.build_signature_base_string(Signature.AccessMethod.POST, new System.Uri("http://example.com/r"), ps));
    }

    [Fact]
    public void the_header_names_the_token_only_once_stored_and_never_the_verifier()
    {
        try
        {
            // With no token stored, the header must carry no oauth_token. A verifier added as a
            // parameter is kept out of the header.
            Api.use(null);
            var before = new Signature(new SortedDictionary<string, string>());
            before.AddParameter("oauth_verifier", "1234567");
            var header = before.GetAuthString(Signature.AccessMethod.GET, Twitter.access_token);
            Assert.DoesNotContain("oauth_token", header);
            Assert.DoesNotContain("oauth_verifier", header);
            Assert.StartsWith("OAuth oauth_consumer_key=\"" + Settings.Default.ConsumerKey + "\"", header);
        }
        finally { Api.use(api.alice); }
        // Once alice's token is back in the settings, a freshly built Signature picks it up.
        Assert.Contains("oauth_token=\"" + api.alice.OAuthToken + "\"",
            new Signature(new SortedDictionary<string, string>()).GetAuthString(Signature.AccessMethod.GET, Twitter.verify_credentials));
    }

    /// <summary>
    /// The rate-limit bar's figures, fetched and read as Twitter.UpdateRateLimitStatus does.
    /// </summary>
    static RateLimitStatus rate_limit()
    {
        var cli = new WebClient();
        cli.Headers["Authorization"] = new Signature(new SortedDictionary<string, string>()).GetAuthString(Signature.AccessMethod.GET, Twitter.rate_limit_status);
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.ASCII.GetString(cli.DownloadData(Twitter.rate_limit_status)));
        return RateLimitStatus.fromXml(tlx);
    }

    [Fact]
    public void the_rate_limit_status_counts_the_calls_of_the_token()
    {
        var before = rate_limit();
        api.twitter.VerifyCredentials();
        var after = rate_limit();
        Assert.Equal(350, after.hourly_limit);
        // The two status fetches in rate_limit are expected not to count themselves, so one
        // VerifyCredentials lowers the remaining hits by exactly one.
        Assert.Equal(before.remaining_hits - 1, after.remaining_hits);
    }
}
