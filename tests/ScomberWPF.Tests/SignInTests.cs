using System.Linq;
using System.Net;
using ScomberWPF.twitter;
using Xunit;

[Collection("api")]
public class SignInTests
{
    readonly Api api;

    public SignInTests(Api api) { this.api = api; }

    [Fact]
    public void the_pin_gives_an_access_token_for_the_account_that_allowed_it()
    {
        try
        {
            var bob = Api.sign_in("bob", true);
            Assert.Equal("bob", bob.ScreenName);
            // UserId comes back as text, not as a number.
            Assert.Equal("12", bob.UserId);
            Api.use(bob);
            var user = api.twitter.VerifyCredentials();
            Assert.Equal(12, user.id);
            Assert.Equal("bob", user.screen_name);
            // Fields that bob's account lacks come back as null.
            Assert.Null(user.location);
            Assert.Null(user.url);
            Assert.Null(user.utc_offset);
        }
        finally { Api.use(api.alice); }
    }

    [Fact]
    public void a_wrong_or_empty_pin_gives_no_token()
    {
        try
        {
            // The wrong PIN is the real one reversed with a 0 appended, so it is one digit longer
            // and can never match.
            Assert.Null(Api.sign_in("bob", false));
            Api.use(null);
            var oa = new OAuth(Twitter.request_token, Twitter.access_token);
            Assert.Null(oa.GetAccessToken(oa.GetRequestToken(), ""));
        }
        finally { Api.use(api.alice); }
    }

    [Fact]
    public void without_a_valid_token_the_account_is_not_signed_in()
    {
        try
        {
            Api.use(null);
            Assert.Null(api.twitter.VerifyCredentials());
            ScomberWPF.Properties.Settings.Default.AccessToken = api.alice.OAuthToken;
            // The right token with a wrong secret makes the signature fail, and the client reports
            // this the same way as having no token.
            ScomberWPF.Properties.Settings.Default.AccessTokenSecret = "wrong";
            Assert.Null(api.twitter.VerifyCredentials());
            // When the call is refused, Friends gives an empty list, not null.
            Assert.Empty(api.twitter.Friends(11));
        }
        finally { Api.use(api.alice); }
    }

    [Fact]
    public void verify_credentials_reads_the_whole_account()
    {
        var user = api.twitter.VerifyCredentials();
        Assert.Equal("Alice", user.name);
        Assert.Equal("Tea & <code>", user.description);
        Assert.Equal("http://alice.example/", user.url);
        Assert.Equal(32400, user.utc_offset);
        Assert.Equal(2, user.friends_count);
        Assert.Null(user.follow_request_sent);
        Assert.Equal("C0DEED", user.profile_link_color.ToString());
        Assert.Equal(new System.DateTime(2010, 4, 1, 9, 0, 0), user.created_at.ToUniversalTime());
    }

    [Fact]
    public void unfollow_and_follow_change_the_friends_and_store_the_account()
    {
        api.twitter.Unfollow(12, "bob");
        // Alice starts by following 12 and 13, and following bob again puts the list back as it
        // was.
        Assert.Equal(new long[] { 13 }, api.twitter.Friends(11));
        Assert.True(api.twitter.Follow(12, "bob", true));
        Assert.Equal(new long[] { 12, 13 }, api.twitter.Friends(11).OrderBy(id => id));
        Assert.Equal("bob", api.twitter.timeline.findUser(12).screen_name);
    }

    [Fact]
    public void a_block_ends_the_follow_and_is_loaded_into_the_blocked_users()
    {
        Assert.True(api.twitter.Block(13, "carol"));
        Assert.Equal(new long[] { 12 }, api.twitter.Friends(11));
        api.twitter.LoadBlockingUsers();
        // The é in carol's description checks that non-ASCII text survives the load.
        Assert.Equal("Caf\u00e9", api.twitter.timeline.block_users.Single(u => u.id == 13).description);

        api.twitter.UnBlock(13, "carol", true, null);
        // UnBlock is asynchronous, so the test polls the server state until the block is gone
        // before it follows carol again.
        Api.eventually(() => api.read(s => s.account(11, null).blocks.Count == 0));
        api.twitter.Follow(13, true);
        Assert.Equal(new long[] { 12, 13 }, api.twitter.Friends(11).OrderBy(id => id));
    }
}
