using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using ScomberWPF.twitter;
using TwitterApi;
using Xunit;

[Collection("api")]
public class StatusTests
{
    readonly Api api;

    public StatusTests(Api api) { this.api = api; }

    Status post(long by, string text)
    {
        // The post runs under the server state's lock, so the new status is in place before any
        // client call reads it.
        return api.read(s => s.post(s.account(by, null), text, null, null));
    }

    [Fact]
    public void update_stores_the_status_and_a_reply_names_the_status_it_answers()
    {
        // The &, < and é check that the text is encoded on the way out and stored unchanged.
        api.twitter.Update("tea & <cake> for caf\u00e9", null);
        Api.eventually(() => api.read(s => s.statuses.Any(x => x.user_id == 11 && x.text == "tea & <cake> for caf\u00e9")));

        var question = post(12, "@alice how are you?");
        api.twitter.Update("@bob fine", question.id);
        Api.eventually(() => api.read(s => s.statuses.Any(x => x.text == "@bob fine" && x.in_reply_to_status_id == question.id)));
    }

    [Fact]
    public void a_home_timeline_refused_for_the_rate_limit_loads_nothing()
    {
        try
        {
            // Carol's token is used, so the limit used up here does not touch alice's count for
            // the other tests.
            Api.use(Api.sign_in("carol", true));
            // hourly_limit calls use up carol's allowance, so the home-timeline request that
            // follows is refused.
            for (int i = 0; i < Server.hourly_limit; ++i)
                api.twitter.VerifyCredentials();
            var shown = api.twitter.timeline.tweets.Count;
            api.twitter.LoadHomeTimeLineOnce(20, null, null, true, true);
            // The refused load must leave the timeline's tweet count as it was.
            Assert.Equal(shown, api.twitter.timeline.tweets.Count);
        }
        finally { Api.use(api.alice); }
    }

    [Fact]
    public void retweet_posts_the_original_as_a_retweet_of_the_account()
    {
        var original = post(13, "worth sharing");
        api.twitter.Retweet(original.id);
        Api.eventually(() => api.read(s => s.statuses.Any(x => x.user_id == 11 && x.retweeted_status == original.id && x.text == "RT @carol: worth sharing")));
    }

    [Fact]
    public void favorite_marks_the_status_there_and_in_the_timeline()
    {
        var liked = post(12, "like me");
        // The status is added to the local timeline so Favorite has a tweet there to mark.
        api.twitter.timeline.Add(Data.tweet(liked.id, Data.user(12, "bob")));
        Assert.True(api.twitter.Favorite(liked.id));
        Assert.True(api.read(s => liked.favorited_by.Contains(11)));
        Assert.True(api.twitter.timeline.findTweet(liked.id).favorited);
    }

    [Fact]
    public void destroy_deletes_an_own_status_there_and_from_the_timeline_but_not_anothers()
    {
        var mine = post(11, "oops");
        var theirs = post(12, "not yours");
        api.twitter.timeline.Add(Data.tweet(mine.id, Data.user(11, "alice")));
        api.twitter.timeline.Add(Data.tweet(theirs.id, Data.user(12, "bob")));

        // Deleting another account's status is refused and leaves that status both on the server
        // and in the timeline.
        api.twitter.StatusesDestroy(theirs.id);
        api.twitter.StatusesDestroy(mine.id);
        // Removal from the timeline happens asynchronously, so the test waits for it before it
        // checks the server.
        Api.eventually(() => api.twitter.timeline.findTweet(mine.id) == null);
        Assert.False(api.read(s => s.statuses.Contains(mine)));
        Assert.True(api.read(s => s.statuses.Contains(theirs)));
        Assert.NotNull(api.twitter.timeline.findTweet(theirs.id));
    }

    [Fact]
    public void a_direct_message_is_left_with_the_recipient()
    {
        api.twitter.PostDirectMessage(12, null, "D @bob see you & bye");
        Api.eventually(() => api.read(s => s.messages.Any(m => m.sender_id == 11 && m.recipient_id == 12 && m.text == "D @bob see you & bye")));
    }

    [Fact]
    public void a_list_timeline_is_read_page_by_page_newest_first()
    {
        // The 45 statuses alternate between bob and carol, the members of list 21.
        var posted = Enumerable.Range(0, 45).Select(i => post(12 + i % 2, "list status " + i).id).ToList();
        // LoadListsTimeLine is not public, so it is reached through reflection, with the list id
        // as its only argument.
        var load = typeof(Twitter).GetMethod("LoadListsTimeLine", BindingFlags.NonPublic | BindingFlags.Instance);
        var nodes = (IEnumerable<XmlNode>)load.Invoke(api.twitter, new object[] { 21L });
        var ids = nodes.Select(n => long.Parse(n["id"].FirstChild.Value)).ToList();
        // The crawl returns newest first, so its first 45 ids are the posted ids in reverse. The
        // distinct check shows that no status repeats across pages.
        Assert.Equal(posted.AsEnumerable().Reverse(), ids.Take(45));
        Assert.Equal(ids.Count, ids.Distinct().Count());
        // A list gone from the server (404) ends the crawl quietly.
        Assert.Empty((IEnumerable<XmlNode>)load.Invoke(api.twitter, new object[] { 999L }));
    }

    [Fact]
    public void update_subscribed_list_brings_the_accounts_lists_into_the_timeline()
    {
        Api.use(null);
        // A separate Twitter is built while no token is stored, so it has its own database and its
        // timers stay idle.
        var twitter = new Twitter(Data.fresh_database(), 200);
        Api.use(api.alice);
        // auth_user is set through reflection and cleared in the finally block, so the instance is
        // left without a signed-in user.
        var auth_user = typeof(Twitter).GetProperty("auth_user");
        try
        {
            // A plain SynchronizationContext is installed on this thread, as the fixture does,
            // before the asynchronous update runs.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            auth_user.SetValue(twitter, twitter.VerifyCredentials());
            twitter.UpdateSubscribedList(11, null);
            Api.eventually(() => twitter.timeline.list_timelines.Count == 1);
        }
        finally { auth_user.SetValue(twitter, null); }
        var list = twitter.timeline.LoadLists().Single();
        Assert.Equal(21, list.id);
        Assert.Equal("@alice/friends", list.full_name);
        Assert.Equal("/alice/friends", list.uri.ToString());
        Assert.Equal(2, list.member_count);
        Assert.Equal(Lists.Mode.public_mode, list.mode);
    }
}
