/*
 * Builds the fixtures the tests feed to TimeLine and Twitter. fresh_database gives each caller its
 * own copy of the database file shipped with the tests. user and tweet fill every constructor
 * argument with fixed values, so a test only has to name the values it checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ScomberWPF.twitter;

/// <summary>
/// Users, statuses and a fresh copy of the built timeline database for the tests.
/// </summary>
static class Data
{
    public static string fresh_database()
    {
        // Each call gets a new GUID folder, so tests that write to the database never see one
        // another's rows.
        var dir = Path.Combine(Path.GetTempPath(), "scomber-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "timeline_database.sdf"), Path.Combine(dir, "timeline_database.sdf"));
        return "Data Source=" + dir + "\\timeline_database.sdf; Persist Security Info=True";
    }

    public static user user(long id, string screen_name, string name = null)
    {
        var c = new color("C0DEED");
        return new user(id, name ?? screen_name, screen_name, null, "about " + screen_name, "http://a0/" + screen_name + "_normal.png",
            "https://a0/" + screen_name + "_normal.png", null, false, 1, c, c, c, c, c, 2, new DateTime(2010, 1, 2, 3, 4, 5), 3, null, null,
            "http://a0/bg.png", "https://a0/bg.png", false, true, false, false, 4, "ja", false, null, 5, false, true, true, false);
    }

    public static Tweet tweet(long id, user by, string text = "hello", user reply_to = null, Entities entity = null, Tweet retweet_of = null)
    {
        // created_at is a fixed minute plus id minutes, so a higher id is always a later status. A
        // reply points at status id - 1 and carries reply_to's id and screen name.
        return new Tweet(id, new DateTime(2012, 5, 6, 7, 8, 0).AddMinutes(id), text, "web", false, false,
            reply_to == null ? (long?)null : id - 1, reply_to == null ? (long?)null : reply_to.id, reply_to == null ? null : reply_to.screen_name,
            false, 0, by, entity ?? no_entity(), retweet_of);
    }

    public static Entities no_entity()
    {
        return new Entities(new List<EntityMention>(), new List<EntityUrl>(), new List<EntityHashtag>(), new List<EntityMedia>());
    }
}
