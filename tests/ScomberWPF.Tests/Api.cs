using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using ScomberWPF.Properties;
using ScomberWPF.twitter;
using TwitterApi;
using Xunit;

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<Api> { }

/// <summary>
/// The stand-in API on a free loopback port, the program's settings pointed at it before Twitter is
/// first used, and a Twitter built while no token is stored (so its crawl timers stay idle), signed
/// in as alice afterwards.
/// </summary>
public class Api : IDisposable
{
    public readonly Server server;
    public readonly Twitter twitter;
    public readonly AccessToken alice;

    public Api()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var s = Settings.Default;
        server = new Server(port, s.ConsumerKey, s.ConsumerSecret);
        server.Start();
        s["TwitterApiRoot"] = server.root;
        WebRequest.DefaultWebProxy = null;
        SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
        twitter = new Twitter(Data.fresh_database(), 200);
        alice = sign_in("alice", true);
        use(alice);
    }

    public static void use(AccessToken token)
    {
        Settings.Default.AccessToken = token == null ? "" : token.OAuthToken;
        Settings.Default.AccessTokenSecret = token == null ? "" : token.OAuthTokenSecret;
    }

    /// <summary>
    /// Sign-in as Twitter.OAuth does it, with the authorize page read as a user would and its PIN
    /// typed in (or a wrong one).
    /// </summary>
    public static AccessToken sign_in(string screen_name, bool right_pin)
    {
        use(null);
        var oa = new OAuth(Twitter.request_token, Twitter.access_token);
        var req = oa.GetRequestToken();
        var page = new WebClient().DownloadString(Twitter.oauth_token.ToString() + req.OAuthToken + "&screen_name=" + screen_name);
        var pin = Regex.Match(page, @"PIN: <code>(\d+)</code>").Groups[1].Value;
        return oa.GetAccessToken(req, right_pin ? pin : new string(pin.Reverse().ToArray()) + "0");
    }

    /// <summary>
    /// Waits up to five seconds for what an asynchronous call leaves behind.
    /// </summary>
    public static void eventually(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); ++i)
            Thread.Sleep(50);
        Assert.True(done());
    }

    public T read<T>(Func<State, T> f)
    {
        lock (server.state) return f(server.state);
    }

    public void Dispose()
    {
        server.Stop();
    }
}
