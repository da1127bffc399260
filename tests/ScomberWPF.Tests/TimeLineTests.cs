using System;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System.Linq;
using ScomberWPF.twitter;
using Xunit;

public class TimeLineTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own database copy and none
    /// sees another's rows.
    /// </summary>
    readonly string db = Data.fresh_database();
    static readonly user alice = Data.user(1, "alice"), bob = Data.user(2, "bob"), carol = Data.user(3, "carol");

    [Fact]
    public void home_timeline_is_stored_and_loaded_newest_first_without_replies_to_its_owner()
    {
        var tl = new TimeLine(db, 200);
        // Add with an owner stores the tweet in that account's home timeline.
        tl.Add(alice, Data.tweet(10, bob));
        tl.Add(alice, Data.tweet(11, carol, "@alice hi", alice));
        tl.Add(alice, Data.tweet(12, alice));
        // The repeated id 12 is not added a second time.
        tl.Add(alice, Data.tweet(12, alice));
        Assert.Equal(new long[] { 10, 11, 12 }, tl.tweets.Select(t => t.id));

        var again = new TimeLine(db, 200);
        // A second TimeLine can only read what the first one stored on disk.
        var home = again.LoadHomeTimeline(200, alice.id);
        // Tweet 11 answers alice, so her home timeline leaves it out even though it was added.
        Assert.Equal(new long[] { 10, 12 }, home.Select(t => t.id).OrderBy(id => id));
        Assert.Equal("bob", home.Single(t => t.id == 10).user.screen_name);
        // With a limit of 1, only the newest status, 12, comes back.
        Assert.Equal(new long[] { 12 }, again.LoadHomeTimeline(1, alice.id).Select(t => t.id));
        // Bob owns no home timeline rows, so his load is empty.
        Assert.Empty(again.LoadHomeTimeline(200, bob.id));
    }

    [Fact]
    public void mentions_are_the_statuses_replying_to_the_account()
    {
        var tl = new TimeLine(db, 200);
        tl.Add(Data.tweet(20, bob, "@alice one", alice));
        tl.Add(Data.tweet(21, carol, "@alice two", alice));
        tl.Add(Data.tweet(22, carol, "@bob three", bob));

        // Of the two replies to alice, the highest id is 21. Carol has no replies, which gives
        // null.
        Assert.Equal(21, tl.max_mention_id(alice.id));
        Assert.Null(tl.max_mention_id(carol.id));
        var mentions = tl.LoadTweets(200, alice.id);
        Assert.Equal(new long[] { 21, 20 }, mentions.Select(t => t.id));
        Assert.Equal("alice", mentions[0].in_reply_to_screen_name);
        // A null account id loads every stored status, here cut to the newest two.
        Assert.Equal(new long[] { 22, 21 }, tl.LoadTweets(2, null).Select(t => t.id));
    }

    [Fact]
    public void direct_messages_are_stored_once_and_loaded_newest_first()
    {
        var tl = new TimeLine(db, 200);
        var first = new DirectMessage(30, new DateTime(2012, 1, 1), "first", bob, alice, Data.no_entity());
        tl.Add(first);
        tl.Add(new DirectMessage(31, new DateTime(2012, 1, 2), "second", alice, bob, null));
        // Adding the same message again leaves the count at two.
        tl.Add(first);
        Assert.Equal(2, tl.direct_messages.Count);

        var dms = new TimeLine(db, 200).LoadDirectMessages(20);
        Assert.Equal(new long[] { 31, 30 }, dms.Select(d => d.id));
        Assert.Equal("bob", dms[1].sender.screen_name);
        Assert.Equal("alice", dms[1].recipient.screen_name);
        Assert.Equal("first", dms[1].text);
        // The limit caps the load at one message.
        Assert.Single(new TimeLine(db, 200).LoadDirectMessages(1));
    }

    static Lists list(string name)
    {
        // The 40 here is the list id that max_list_status_id is asked about later. Only the name
        // changes between calls.
        return new Lists("friends", name, new Uri("/alice/friends", UriKind.Relative), 0, 40, 2, Lists.Mode.private_mode,
            new DateTime(2012, 2, 3), "@alice/friends", null);
    }

    [Fact]
    public void a_list_added_twice_is_updated_and_its_statuses_are_kept()
    {
        var tl = new TimeLine(db, 200);
        tl.Add(alice.id, list("friends"));
        // A second Add with the same list updates the stored row instead of adding another one.
        tl.Add(alice.id, list("renamed"));
        Assert.Single(tl.list_timelines);

        var lists = tl.LoadLists();
        Assert.Equal("renamed", lists.Single().name);
        Assert.Equal(Lists.Mode.private_mode, lists.Single().mode);
        Assert.Null(lists.Single().description);

        tl.Add(lists.Single(), Data.tweet(41, bob));
        tl.Add(lists.Single(), Data.tweet(42, carol));
        // The duplicate 42 is dropped.
        tl.Add(lists.Single(), Data.tweet(42, carol));
        Assert.Equal(new long[] { 41, 42 }, tl.list_timelines.Single().Item2.Select(t => t.id));
        // The highest status in list 40 is 42, and a list with no statuses gives null.
        Assert.Equal(42, tl.max_list_status_id(40));
        Assert.Null(tl.max_list_status_id(99));

        var loaded = tl.LoadListsTimelines(lists, 200).Single();
        Assert.Equal(new long[] { 41, 42 }, loaded.Item2.Select(t => t.id));
        // A limit of 1 keeps only the newest status, 42.
        Assert.Equal(new long[] { 42 }, tl.LoadListsTimelines(lists, 1).Single().Item2.Select(t => t.id));
    }

    [Fact]
    public void favorite_sets_the_stored_flag_and_refreshes_the_view()
    {
        var tl = new TimeLine(db, 200);
        tl.Add(Data.tweet(50, bob));
        Assert.True(tl.favorite(50, true));
        Assert.True(tl.findTweet(50).favorited);
        // The flag is also set on the tweet in the tweets collection, not only in the database.
        Assert.True(tl.tweets.Single().favorited);
        tl.favorite(50, false);
        Assert.False(tl.findTweet(50).favorited);
    }

    [Fact]
    public void deleting_a_tweet_removes_it_from_the_timeline_and_the_database()
    {
        var tl = new TimeLine(db, 200);
        tl.Add(Data.tweet(60, alice));
        tl.Add(Data.tweet(61, alice));
        Assert.True(tl.deleteTweet(60));
        Assert.Null(tl.findTweet(60));
        Assert.Equal(new long[] { 61 }, tl.tweets.Select(t => t.id));
        // A second delete of the same id finds nothing and returns false.
        Assert.False(tl.deleteTweet(60));
    }

    [Fact]
    public void followers_are_stored_once_and_loaded_at_start()
    {
        var tl = new TimeLine(db, 200);
        Assert.True(tl.Add(bob));
        // Add returns false for an id already stored, yet the reload below shows that the stored
        // row took the new name.
        Assert.False(tl.Add(Data.user(2, "bob", "Bob renamed")));
        tl.AddFollowers(alice.id, bob);
        // Adding the same follower twice leaves one entry.
        tl.AddFollowers(alice.id, bob);
        Assert.Single(tl.followers);

        var again = new TimeLine(db, 200);
        Assert.Equal("Bob renamed", again.followers.Single().name);
        Assert.Null(again.findUser(99));
    }

    /// <summary>
    /// The row is put in as LoadBlockUsers reads it: the account in id, the user it blocks in
    /// user_id.
    /// </summary>
    [Fact]
    public void the_users_an_account_blocks_are_loaded()
    {
        var tl = new TimeLine(db, 200);
        tl.Add(carol);
        var con = new SqlCeConnection(db);
        con.Open();
        // The block row is written straight into the table, bypassing TimeLine.
        new SqlCeCommand("insert into blocking_users (id, user_id) values (1, 3)", con).ExecuteNonQuery();
        Assert.Equal(new[] { "carol" }, tl.LoadBlockUsers(alice.id).Select(u => u.screen_name));
    }

    [Fact]
    public void entities_and_retweets_come_back_from_the_database()
    {
        // The offsets frame each entity in the text below: @bob at 0 to 4, the t.co link at 5 to
        // 18 and #tag at 19 to 23.
        var entity = new Entities(
            new List<EntityMention> { new EntityMention(new IndiciesEntity<string>("bob", 0, 4), bob.id, "Bob") },
            new List<EntityUrl> { new EntityUrl(new IndiciesEntity<Uri>(new Uri("http://t.co/x"), 5, 18), new Uri("http://example.com/"), "example.com") },
            new List<EntityHashtag> { new EntityHashtag("tag", 19, 23) },
            new List<EntityMedia>());
        var tl = new TimeLine(db, 200);
        tl.Add(bob);
        var original = Data.tweet(70, carol, "@bob http://t.co/x #tag", entity: entity);
        // Only the retweet is added, and the original with its entities comes back through
        // findTweet of the retweet.
        tl.Add(Data.tweet(71, alice, "RT @carol: @bob http://t.co/x #tag", retweet_of: original));

        var rt = tl.findTweet(71);
        Assert.Equal(70, rt.retweeted_status.id);
        var e = rt.retweeted_status.entity;
        Assert.Equal(new[] { "bob" }, e.mentions.Select(m => m.screen_name.entity));
        Assert.Equal(4, e.mentions[0].end_offset);
        Assert.Equal("http://example.com/", e.urls.Single().expanded.ToString());
        Assert.Equal(19, e.hashtags.Single().begin_offset);
        // The color set by Data.user comes back as the same hex text.
        Assert.Equal("C0DEED", rt.user.profile_link_color.ToString());
    }
}
