/*
 * Checks the small helpers in ScomberWPF.Prelude and the date and list-mode parsers. The helpers
 * are chopping, list search, the null-passing bind, Maybe and text parsing. Each is checked by
 * direct calls with worked values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ScomberWPF.Prelude;
using ScomberWPF.twitter;
using Xunit;

// Twitter.parse_created_at starts the Twitter type, so this class waits for the stand-in API's settings.
[Collection("api")]
public class PreludeTests
{
    [Fact]
    public void chop_cuts_into_pieces_of_n_and_refuses_an_empty_piece()
    {
        // Five items cut into pieces of two give counts of 2, 2 and 1, and the last piece holds
        // only 5.
        Assert.Equal(new[] { 2, 2, 1 }, Enumerable.Range(1, 5).Chop(2).Select(c => c.Count()));
        Assert.Equal(new[] { 5 }, Enumerable.Range(1, 5).Chop(2).Last());
        // ToList forces the sequence to be enumerated, so the exception is caught whether Chop
        // checks its size at once or lazily.
        Assert.Throws<ArgumentOutOfRangeException>(() => Enumerable.Range(1, 5).Chop(0).ToList());
    }

    [Fact]
    public void remove_if_and_find_if_take_the_first_match_only()
    {
        var xs = new List<string> { "a", "b", "b" };
        // Only the first "b" is removed and returned, and the second stays in the list.
        Assert.Equal("b", xs.remove_if(x => x == "b"));
        Assert.Equal(new[] { "a", "b" }, xs);
        Assert.Null(xs.remove_if(x => x == "z"));
        // The int 1 is passed over as not being a string, and "a" fails the predicate, which
        // leaves "b".
        Assert.Equal("b", ((IEnumerable)new object[] { 1, "a", "b" }).find_if<string>(x => x != "a"));
        Assert.Null(((IEnumerable)new object[] { 1 }).find_if<string>(x => true));
    }

    [Fact]
    public void bind_passes_null_through_and_calls_f_on_a_value()
    {
        Assert.Null(MaybeM.bind((int?)null, (int i) => (int?)(i + 1)));
        Assert.Equal(3, MaybeM.bind((int?)2, (int i) => (int?)(i + 1)));
        Assert.Null(MaybeM.bind((string)null, (string s) => s.Length as int?));
        Assert.Equal("ab", MaybeM.bind("a", (string s) => s + "b"));
    }

    [Fact]
    public void maybe_of_null_is_nothing_and_just_of_null_throws()
    {
        Assert.False(new Maybe<string>((string)null).HasValue);
        Assert.Throws<InvalidOperationException>(() => Maybe<string>.Nothing.Value);
        Assert.Throws<ArgumentNullException>(() => Maybe<string>.Just(null));
        // Equality compares the held values, so two separately built Maybes of "a" are equal.
        Assert.True(Maybe<string>.Just("a") == new Maybe<string>("a"));
        Assert.True(Maybe<string>.Nothing == new Maybe<string>((string)null));
        Assert.Equal("x", Maybe<string>.Nothing.GetValue("x"));
        Assert.Equal(2, Maybe<string>.Just("ab").Bind(s => Maybe<int>.Just(s.Length)).Value);
    }

    [Fact]
    public void parse_gives_null_for_text_out_of_range()
    {
        Assert.Equal((ushort)120, Parse.uint16_parse("120"));
        // 70000 is above the 65535 ceiling of a ushort and -1 is below its floor, so both give
        // null.
        Assert.Null(Parse.uint16_parse("70000"));
        Assert.Null(Parse.uint16_parse("-1"));
        Assert.Null(Parse.int64_parse("x"));
        // "1" is not accepted as a boolean.
        Assert.Null(Parse.bool_parse("1"));
    }

    [Fact]
    public void dates_and_list_modes_parse_as_twitter_writes_them()
    {
        // The text is in Twitter's created_at format with a +0000 offset, and the result is turned
        // back to UTC before it is compared.
        Assert.Equal(new DateTime(2012, 5, 6, 7, 8, 9), Twitter.parse_created_at("Sun May 06 07:08:09 +0000 2012").Value.ToUniversalTime());
        // An ISO-style date is not in that format, so it gives null.
        Assert.Null(Twitter.parse_created_at("2012-05-06 07:08:09"));
        Assert.Equal(Lists.Mode.private_mode, Lists.mode_parse("private"));
        Assert.Null(Lists.mode_parse("secret"));
        Assert.Null(Lists.fromXml(null));
    }
}
