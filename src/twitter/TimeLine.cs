/*
 * Keeps tweets, users, direct messages, lists and their links in a SQL Server Compact database and
 * mirrors part of that data in observable collections for WPF views. One connection, opened by the
 * constructor and closed by Dispose, carries every command. Add methods first write through the
 * private writeToDB family, which stores a tweet's author and entities before its statuses row,
 * then append to the matching collection, mostly under a lock and usually only when no item with
 * that id is present. Load and find methods rebuild objects row by row via findUser, LoadEntity
 * and findTweet; the max_ members report the highest stored ids.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlServerCe;
using System.Windows;

using ScomberWPF.Prelude;


namespace ScomberWPF.twitter
{
    /// <summary>
    /// TimeLine集合
    /// </summary>
    public class TimeLine :IDisposable
    {
        #region Private Filed

        /// <summary>
        /// The single connection every command in this class runs on. It is opened in the
        /// constructor and closed only in Dispose, so every other member works only between those
        /// two calls.
        /// </summary>
        private SqlCeConnection con;

        #endregion

        #region Public Property

        /// <summary>
        /// Home TimeLine
        /// </summary>
        public ObservableCollection<TweetView> tweets{get; private set;}
        /// <summary>
        /// ブロックしたユーザーのリスト
        /// </summary>
        public ObservableCollection<user> block_users{get; private set;}
        /// <summary>
        /// フォローしているユーザーのリスト
        /// </summary>
        public ObservableCollection<user> followers { get; private set; }

        /// <summary>
        /// 受信したメッセージのリスト
        /// </summary>
        public ObservableCollection<DirectMessage> direct_messages { get; private set; }

        /// <summary>
        /// List TimeLines
        /// </summary>
        public ObservableCollection<Tuple<Lists, ObservableCollection<TweetView>>> list_timelines{get; private set;}

        /// <summary>
        /// DBの中で最後に格納したツイートのid
        /// </summary>
        public long? max_id
        {
            // Returns the largest id in statuses, or null when the table is empty, because max()
            // over no rows still yields one row, holding DBNull. A SQL error is first shown to the
            // user in a message box and then rethrown, so callers still receive the exception.
            get
            {try{
                var com = new SqlCeCommand("select max(id) from statuses", con);
                // The reader is disposed by the using statement before the value leaves the
                // getter; the cast to long expects the id column to come back as a 64-bit integer.
                using(var rdr = com.ExecuteReader())
                    if (rdr.Read() && !rdr.IsDBNull(0))
                        return (long)rdr[0];
                    else
                        return null;
                }
                catch(SqlCeException e) 
                {
                    // The message box blocks the calling thread until it is dismissed, and only
                    // then is the exception rethrown.
                    MessageBox.Show(e.Message);
                    throw e;
                }
            }
        }
        /// <summary>
        /// DB内で最後に取得したdirect messageのid
        /// </summary>
        public long? max_dm_id
        {get{
            // Same pattern as max_id, but over direct_messages: null on an empty table, and a
            // SqlCeException is shown in a message box before it is rethrown.
            try{
                    var com = new SqlCeCommand("select max(id) from direct_messages", con);
                    using(var rdr = com.ExecuteReader())
                        if (rdr.Read() && !rdr.IsDBNull(0))
                            return (long)rdr[0];
                        else
                            return null;
                }
                catch(SqlCeException e) 
                {
                    MessageBox.Show(e.Message);
                    throw e;
                }
            }
        }
        /// <summary>
        /// DB内で特定のユーザーが最後に送ったdirect messageのid
        /// </summary>
        public long? max_dm_sent_id(long sender_id)
        {
            // Here the sender id goes in as a parameter, and no exception is caught, so a
            // SqlCeException reaches the caller without a message box. Returns null when this
            // sender has no stored messages.
            var com = new SqlCeCommand("select max(id) from direct_messages where sender = @sender", con);
            com.Parameters.AddWithValue("@sender", sender_id);
            using (var rdr = com.ExecuteReader())
                if (rdr.Read() && !rdr.IsDBNull(0))
                    return (long)rdr[0];
                else
                    return null;
        }
        /// <summary>
        /// DB内で最後のmentionのid
        /// </summary>
        public long? max_mention_id(long to_user_id)
        {
            // Finds the highest status id whose in_reply_to_user_id equals the given user, or null
            // when there is none. Example: stored replies with ids 100 and 140 to user 7 make
            // max_mention_id(7) return 140.
            try{
                string sql = "select max(id) from statuses where in_reply_to_user_id = " + to_user_id.ToString();
                var    com = new SqlCeCommand(sql, con);
                using(var rdr = com.ExecuteReader())
                    if (rdr.Read() && !rdr.IsDBNull(0))
                        return (long)rdr[0];
                    else
                        return null;
                }
                catch(SqlCeException e) { throw e; }
        }
        /// <summary>
        /// DB内の最後のlistに追加されたツイートのidを取ってくる関数
        /// </summary>
        public long? max_list_status_id(long list_id)
        {
            // Reads the newest status_id from the lists_statuses link rows for this list, not from
            // statuses, so the answer depends only on which links are stored.
            string sql = "select max(status_id) from lists_statuses where list_id = " + list_id.ToString();
            var com = new SqlCeCommand(sql, con);
            // The as-cast gives null instead of throwing if the column value is not a boxed long.
            using (var rdr = com.ExecuteReader())
                if (rdr.Read() && !rdr.IsDBNull(0))
                    return rdr[0] as long?;
                else
                    return null;
        }

        #endregion

        #region Constractors

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="path_to_db">DBへの接続文字列</param>
        public TimeLine(string path_to_db, int initial_load)
        {
            // path_to_db is passed straight to SqlCeConnection as its connection string, and Open
            // runs at once, so a failure to open the database surfaces as an exception from this
            // constructor.
            con = new SqlCeConnection(path_to_db);
            con.Open();

            // Every collection must exist before LoadFollowers runs below, because that call
            // appends to followers; the other collections start empty and are filled only by later
            // Add calls.
            tweets       = new ObservableCollection<TweetView>();
            block_users  = new ObservableCollection<user>();
            followers    = new ObservableCollection<user>();
            direct_messages = new ObservableCollection<DirectMessage>();
            list_timelines = new ObservableCollection<Tuple<Lists, ObservableCollection<TweetView>>>();
            // Fills followers from the friends table, skipping any friend id that has no users
            // row.
            LoadFollowers();

        }
        #endregion

        #region パブリックメソッド

        /// <summary>
        /// 1ツイートをDBにInsertする
        /// </summary>
        /// <param name="item">追加するツイート</param>
        public void Add(Tweet item)
        {
            // The tweet, its author and its entities are stored before the in-memory check, so the
            // database is updated even when a view for this id already exists.
            writeToDB(item);
            // Holding the tweets lock keeps the check and the Add together, so two callers that
            // both take this lock cannot add the same id twice.
            lock (tweets)
            {
                // Duplicates are detected by tweet id. An existing view is left unchanged and is
                // not refreshed with the new data; new views go to the end, so the collection is
                // in arrival order.
                if (Collection.find_if(tweets, t=> t.impl.id == item.id) == null)
                    tweets.Add(new TweetView(item));
            }
        }
        /// <summary>
        /// 1ツイートをDBにInsertする
        /// </summary>
        /// <param name="user">ツイートしたユーザー</param>
        /// <param name="item">ツイート</param>
        public void Add(user user, Tweet item)
        {
            // Records the tweet in home_timeline for this user; that call then writes the tweet
            // itself. Its bool result is not used here.
            writeToDB(user, item);
            lock (tweets)
            {
                // Same id check as Add(Tweet): the first view for an id stays, and later adds of
                // that id only update the database.
                if (Collection.find_if(tweets,t => t.impl.id == item.id) == null)
                    tweets.Add(new TweetView(item));
            }
        }
        /// <summary>
        /// 1つのダイレクトメッセージを表示するリストに追加する
        /// </summary>
        /// <param name="dm">direct message</param>
        public void Add(DirectMessage dm)
        {
            // Stores sender, recipient, entities and the message row; the in-memory step below
            // runs even if that write reports a duplicate.
            writeToDB(dm);
            lock (tweets)
            {
                // Contains relies on DirectMessage's own equality rather than an id comparison,
                // and the check-and-add runs while holding the lock on tweets.
                if(!direct_messages.Contains(dm))
                    direct_messages.Add(dm);
            }
        }
        /// <summary>
        /// 1つのlistをtimelineに追加する
        /// </summary>
        public void Add(Lists list)
        {
            // writeToDB inserts the list, or overwrites it when the insert hits a duplicate;
            // either way the in-memory entry below is created only if no entry with this list id
            // exists.
            writeToDB(list);
            lock (list_timelines)
            {
               // Each new entry pairs the list with its own empty tweet collection, which
               // Add(Lists, Tweet) fills later.
               if( Collection.find_if(list_timelines, li => li.Item1.id == list.id) == null) 
                list_timelines.Add(
                    Tuple.Create(list, new ObservableCollection<TweetView>())
                    );
            }
        }
        /// <summary>
        /// 1つのlistをtimelineに追加する(こっちはfriend listのみ追加に対応している実装)
        /// </summary>
        public void Add(long user_id, Lists list)
        {
            // Order matters: the list row and its in-memory entry are created first, then the user
            // and list id pair goes into list_subscribes. A repeated subscription comes back as
            // false and is ignored.
            Add(list);
            writeToDB(user_id, list.id);
        }
        /// <summary>
        /// statusを特定のlistに追加する
        /// </summary>
        public void Add(Lists list, Tweet tweet)
        {
            // The tweet row, its author and its entities are stored before the lists_statuses
            // link, so the link points at a stored status.
            writeToDB(tweet);
            // The link insert is skipped when the pair already exists; its result is not checked.
            writeListStatusToDB(list.id, tweet.id);
            // Takes list_timelines first and then the inner collection, the same order deleteTweet
            // uses. If the list has no in-memory entry yet, the tweet is kept only in the
            // database.
            lock (list_timelines)
            {
                var li = Collection.find_if(list_timelines, x => x.Item1.id == list.id);
                // Within the list's collection the same id check applies, so a tweet appears at
                // most once per list timeline.
                if (li != null)
                    lock (li.Item2)
                        if (Collection.find_if(li.Item2, t => t.impl.id == tweet.id) == null)
                            li.Item2.Add(new TweetView(tweet));
            }
        }

        /// <summary>
        /// friend is added to followers only when writeToDBFriend reports a new friends row; an
        /// existing pair returns false and leaves the in-memory list unchanged. The friend's own
        /// users row is not written here, and LoadFollowers on a later start skips friend ids
        /// without a users row.
        /// </summary>
        public void AddFollowers(long user_id, user friend)
        {
            if (writeToDBFriend(user_id, friend.id))
                followers.Add(friend);
        }
        /// <summary>
        /// 1ユーザーをDBにInsertする
        /// </summary>
        /// <param name="user">追加するユーザー</param>
        public bool Add(user user)
        {
            // Returns true only for a fresh insert; an update of an existing user, or a duplicate
            // error, gives false.
            return writeToDB(user);
        }
        /// <summary>
        /// ブロックしたユーザーをDBにInsertしてリストに追加する
        /// </summary>
        /// <param name="user">ブロックしたユーザー</param>
        public bool AddBlockUser(user user)
        {
            // Blocking the same id again makes writeBlockUserToDB return false, so block_users
            // does not get a second entry for it. The user's own users row is not written here.
            if (writeBlockUserToDB(user.id))
            {
                block_users.Add(user);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Closes the shared connection; any member called afterwards runs a command on a closed
        /// connection and fails.
        /// </summary>
        public void Dispose()
        {
            con.Close();
        }
        #endregion

        #region DBに接続してTweetを取ってくる実装
        /// <summary>
        /// cast a null object when the type T is reference type and just cast the object itself when it is not.
        /// </summary>
        /// <typeparam name="T">type of the object</typeparam>
        /// <param name="m">object to be casted</param>
        static object dbnull_cast<T>(T m) where T : class
        {
            // AddWithValue needs DBNull.Value, not a C# null, to send SQL NULL. Both dbnull_cast
            // overloads map null to DBNull.Value and pass other values through. Example: a user
            // with no location sends NULL for @location.
            return m == null ? DBNull.Value : (object)m;
        }
        /// <summary>
        /// Overload for nullable structs: a present value is unwrapped, so an int? holding 5 goes
        /// in as a boxed int 5, and an empty one goes in as DBNull.
        /// </summary>
        static object dbnull_cast<T>(T? m) where T : struct
        {
            return m == null ? DBNull.Value : (object)m.Value;
        } 
        /// <summary>
        /// cast System.DBNull to a nullable struct object
        /// </summary>
        /// <typeparam name="T">type of the struct</typeparam>
        /// <param name="obj">the object to be casted</param>
        static T? to_struct<T>(object obj) where T : struct
        {
            // Reverse of dbnull_cast for reads: DBNull becomes null and anything else is unboxed,
            // which throws if the stored type differs from T. Example: a NULL utc_offset reads
            // back as a null int?.
            return obj == DBNull.Value ? (T?)null : (T?)obj;
        }
        /// <summary>
        /// cast System.DBNull to a class type object
        /// </summary>
        static T to_class<T>(object obj) where T : class
        {
            // Reference-type counterpart: DBNull becomes null, and other values are cast to T.
            return obj == DBNull.Value ? (T)null : (T)obj;
        }
        /// <summary>
        ///  select a single user object from the given 'id' to database
        /// </summary>
        /// <param name="id">the object id to selecting</param>
        /// <returns>the result object</returns>
        public user findUser(long id)
        {
            // Loads one users row by id and maps it column by column into the user constructor.
            // Columns that may be NULL go through to_class or to_struct; the rest are cast
            // directly, so an unexpected NULL in one of them throws InvalidCastException. Returns
            // null when no row matches.
            var sql = @"select [id],[name],[screen_name],[location],[description],[profile_image_url],[profile_image_url_https],[url],[protected],[followers_count],[profile_background_color],[profile_text_color],[profile_link_color],[profile_sidebar_fill_color],[profile_sidebar_border_color],[friends_count],[created_at],[favourites_count],[utc_offset],[time_zone],[profile_background_image_url],[profile_background_image_url_https],[profile_background_tile],[profile_use_background_image],[geo_enabled],[verified],[statuses_count],[lang],[contributors_enabled],[follow_request_sent],[listed_count],[show_all_inline_media],[default_profile],[default_profile_image],[is_translator] from users where id = " + id.ToString();
            try
            {
                var com = new SqlCeCommand(sql, con);
                // Colour columns hold text that is turned back into color objects. They are
                // written with color.ToString in build_sql_parameters, so the two formats must
                // stay in step.
                using (var rdr = com.ExecuteReader())
                    if (rdr.Read())
                        return new user((long)rdr["id"], (string)rdr["name"], (string)rdr["screen_name"], to_class<string>(rdr["location"]), to_class<string>(rdr["description"]), (string)rdr["profile_image_url"], (string)rdr["profile_image_url_https"], to_class<string>(rdr["url"]), (bool)rdr["protected"], (int)rdr["followers_count"], new color((string)rdr["profile_background_color"]), new color((string)rdr["profile_text_color"]), new color((string)rdr["profile_link_color"]), new color((string)rdr["profile_sidebar_fill_color"]), new color((string)rdr["profile_sidebar_border_color"]), (int)rdr["friends_count"], (DateTime)rdr["created_at"], (int)rdr["favourites_count"], to_struct<int>(rdr["utc_offset"]), to_class<string>(rdr["time_zone"]), (string)rdr["profile_background_image_url"], (string)rdr["profile_background_image_url_https"], (bool)rdr["profile_background_tile"], (bool)rdr["profile_use_background_image"], (bool)rdr["geo_enabled"], (bool)rdr["verified"], (int)rdr["statuses_count"], (string)rdr["lang"], (bool)rdr["contributors_enabled"], to_struct<bool>(rdr["follow_request_sent"]), (int)rdr["listed_count"], (bool)rdr["show_all_inline_media"], (bool)rdr["default_profile"], (bool)rdr["default_profile_image"], (bool)rdr["is_translator"]);
                    else
                        return null;
            }
            catch (SqlCeException e) { throw e; }
        }
        /// <summary>
        ///  select a single url entity object from the given 'id' to database
        /// </summary>
        /// <param name="id">the object id to selecting</param>
        /// <returns>the result object</returns>
        private List<EntityUrl> LoadEntityUrl(long id)
        {
            // Returns every entity_urls row whose id matches the owning status or message id, one
            // EntityUrl per row; an owner with none gives an empty list, not null.
            var sql = @"select [id], [begin_offset], [end_offset], [url], [display_url], [expanded_url] from entity_urls where id = " + id.ToString();
            var ret = new List<EntityUrl>();

            try
            {
                var com = new SqlCeCommand(sql, con);
                // Each stored url text is parsed back into a Uri, so a value that does not parse
                // as an absolute Uri throws here.
                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                        ret.Add( new EntityUrl(new IndiciesEntity<Uri>(new Uri((string)rdr["url"]), (int)rdr["begin_offset"], (int)rdr["end_offset"]),new Uri((string)rdr["expanded_url"]),(string)rdr["display_url"]));
            }
            catch (SqlCeException e) { throw e; }
            return ret;
        }
        /// <summary>
        ///  select a single hashtag entity object from the given 'id' to database
        /// </summary>
        /// <param name="id">the object id to selecting</param>
        /// <returns>the result object</returns>
        private List<EntityHashtag> LoadEntityHashtags(long id)
        {
            // Same approach for hashtags: every row for the owner id, in whatever order the
            // database returns them, since there is no order by.
            var sql = @"select [id], [text], [begin_offset], [end_offset] from entity_hashtags where id = " + id.ToString();
            var ret = new List<EntityHashtag>();

            try
            {
                var com = new SqlCeCommand(sql, con);
                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                        ret.Add( new EntityHashtag((string)rdr["text"],(int)rdr["begin_offset"], (int)rdr["end_offset"]));
            }
            catch (SqlCeException e) { throw e; }
            return ret;
        }
        /// <summary>
        ///  select a single media entity object from the given 'id' to database
        /// </summary>
        /// <param name="id">the object id to selecting</param>
        /// <returns>the result object</returns>
        private List<EntityMedia> LoadEntityMedia(long id)
        {
            // Rows whose type text is not photo are read but dropped, so only photo media are
            // returned.
            var sql = @"select [media_id], [type], [url], [begin_offset], [end_offset], [media_url], [media_url_https], [expanded_url], [display_url], [thumb_h], [thumb_w], [thumb_resize], [large_h], [large_w], [large_resize], [medium_h], [medium_w], [medium_resize], [small_h], [small_w], [small_resize] from entity_media where id = " + id.ToString();
            var ret = new List<EntityMedia>();
            try
            {
                var com = new SqlCeCommand(sql, con);
                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                        if((string)rdr["type"] == "photo"){
                            // Each size is rebuilt from its stored resize text plus its h and w
                            // columns; Size.from parses the text that writeToDB stored from
                            // resize.ToString, and Value unwraps the parsed result.
                            var thumb = new EntityMedia.Sizes.Size(EntityMedia.Sizes.Size.from((string)rdr["thumb_resize"]).Value, (int)rdr["thumb_h"], (int)rdr["thumb_w"]);
                            var large = new EntityMedia.Sizes.Size(EntityMedia.Sizes.Size.from((string)rdr["large_resize"]).Value, (int)rdr["large_h"], (int)rdr["large_w"]);
                            var medim = new EntityMedia.Sizes.Size(EntityMedia.Sizes.Size.from((string)rdr["medium_resize"]).Value, (int)rdr["medium_h"], (int)rdr["medium_w"]);
                            var small = new EntityMedia.Sizes.Size(EntityMedia.Sizes.Size.from((string)rdr["small_resize"]).Value, (int)rdr["small_h"], (int)rdr["small_w"]);
                            // media_id, not the owner id, becomes the entity's own id; the stored
                            // url, media urls and expanded url are parsed back into Uri objects.
                            ret.Add( new EntityMedia((long)rdr["media_id"], EntityMedia.media_type.photo, 
                                        new IndiciesEntity<Uri>(new Uri((string)rdr["url"]), (int)rdr["begin_offset"], (int)rdr["end_offset"]),
                                        new Uri((string)rdr["media_url"]),new Uri((string)rdr["media_url_https"]),new Uri((string)rdr["expanded_url"]),(string)rdr["display_url"],
                                        new EntityMedia.Sizes(thumb, large, medim, small)));
                        }
            }
            catch (SqlCeException e) { throw e; }
            return ret;
        }
        /// <summary>
        ///  select a single mention entity object from the given 'id' to database
        /// </summary>
        /// <param name="id">the object id to selecting</param>
        /// <returns>the result object</returns>
        private List<EntityMention> LoadEntityMentions(long id)
        {
            // Rows are matched on the owning id. The screen name prefers the current users row
            // over the copy stored with the mention, so a user whose users row has since been
            // updated shows the newer name.
            var sql = @"select [begin_offset], [end_offset], [user_id], [name], [screen_name] from entity_mentions where id = " + id.ToString();
            var ms = new List<EntityMention>();
            try
            {
                var com = new SqlCeCommand(sql, con);
                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                    {
                        // Runs one extra users query for each mention row.
                        var user = findUser((long)rdr["user_id"]);
                        var screen_name = "";
                        if (user != null)
                            screen_name = user.screen_name;
                        else
                            screen_name = (string)rdr["screen_name"];

                        // A mention is added only when both offsets read as int: the as int? casts
                        // give null for a NULL column, and the nested binds then skip the Add. The
                        // null returned inside the lambda is the Unit result.
                        MaybeM.bind<int, Unit>(rdr["begin_offset"] as int?, begin_offset =>
                            MaybeM.bind<int, Unit>(rdr["end_offset"] as int?, end_offset =>
                            {
                                ms.Add(new EntityMention(
                                    new IndiciesEntity<string>(screen_name, begin_offset, end_offset),
                                    (long)rdr["user_id"],
                                    (string)rdr["name"]));
                                return null;
                            }));
                    }
            }
            catch (SqlCeException e) { throw e; }
            // Mentions come back in the order the database returns the rows.
            return ms;
        }
        /// <summary>
        /// select a single hashtag entity object from the given 'id' to database
        /// </summary>
        /// <param name="id">the object id to selecting</param>
        /// <returns>the result object</returns>
        private Entities LoadEntity(long id)
        {
            // Builds the full Entities for one owner id with four queries, in the order mentions,
            // urls, hashtags, media. A failure in any of them propagates, and no partial Entities
            // is returned. Statuses and direct messages share these tables and their id space.
            var mentions = new List<EntityMention>();
            var urls = new List<EntityUrl>();
            var hashtags = new List<EntityHashtag>();
            var medias = new List<EntityMedia>();
            try
            {
                mentions = LoadEntityMentions(id);
                urls = LoadEntityUrl(id);
                hashtags = LoadEntityHashtags(id);
                medias = LoadEntityMedia(id);
            }
            catch (SqlCeException e) { throw e; }
            // Each list is never null here, because the four loaders always return a list, even an
            // empty one.
            return new Entities(mentions, urls, hashtags, medias);
        }
        /// <summary>
        /// select a single tweet object from the given 'id' to database.
        /// </summary>
        /// <param name="id">the object id to selecting</param>
        /// <returns>the result object</returns>
        public Tweet findTweet(long id)
        {
            // Loads one status by id, with its author from findUser, its entities from LoadEntity
            // and, when retweeted_status is set, the retweeted tweet from a recursive call on that
            // id, so a chain of retweets is loaded to its end. The author is null if the users row
            // is missing.
            var sql = @"select [id],[created_at],[text],[source],[truncated],[favorited],[in_reply_to_status_id],[in_reply_to_user_id],[in_reply_to_screen_name],[retweeted], [retweet_count], [user_id], [retweeted_status] from statuses where id = " + id.ToString();
            try
            {
                var com = new SqlCeCommand(sql, con);
                using (var rdr = com.ExecuteReader())
                    if (rdr.Read())
                        return new Tweet(
                            (long)rdr["id"],
                            (DateTime)rdr["created_at"],
                            (string)rdr["text"],
                            (string)rdr["source"],
                            (bool)rdr["truncated"],
                            (bool)rdr["favorited"],
                            to_struct<long>(rdr["in_reply_to_status_id"]),
                            to_struct<long>(rdr["in_reply_to_user_id"]),
                            to_class<string>(rdr["in_reply_to_screen_name"]),
                            (bool)rdr["retweeted"],
                            (int)rdr["retweet_count"],
                            findUser((long)rdr["user_id"]),
                            LoadEntity((long)rdr["id"]),
                            to_struct<long>(rdr["retweeted_status"]).bind(findTweet));

            }
            catch (SqlCeException e) { throw e; }
            // Reached only when the reader found no row with this id.
            return null;
        }
        /// <summary>
        /// select direct messages from database
        /// </summary>
        /// <param name="limit">the number to selecting</param>
        /// <returns>a set of direct message</returns>
        public List<DirectMessage> LoadDirectMessages(int? limit)
        {
            // limit becomes a top clause only when given. Example: 20 gives "select top (20)
            // [id],...", while null selects every message. Rows come newest first by created_at.
            var sql = @"select " + (limit != null ? "top (" + limit.ToString() + ") " : "") +
                @"[id],[created_at],[text],[sender],[recipient] from direct_messages order by created_at desc";
            var ret = new List<DirectMessage>();
            try
            {
                var com = new SqlCeCommand(sql, con);
                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                    {
                        // Entities are loaded by the message id. Sender and recipient are looked
                        // up with findUser and are null if their users rows are missing.
                        var e = LoadEntity((long)rdr["id"]);
                        ret.Add(new DirectMessage(
                            (long)rdr["id"],
                            (DateTime)rdr["created_at"],
                            (string)rdr["text"],
                            findUser((long)rdr["sender"]),
                            findUser((long)rdr["recipient"]),
                            e));
                    }
                return ret;
            }
            catch (SqlCeException e) { throw e; }
        }

        /// <summary>
        /// select home timeline from database
        /// </summary>
        /// <param name="limit">the number to selecting</param>
        /// <param name="user_id">the user's id who have a home timeline to selecting</param>
        /// <returns>a set of tweets (home timeline)</returns>
        public List<TweetView> LoadHomeTimeline(int? limit, long user_id)
        {
            // The inner query picks this user's newest home_timeline status ids, limited by top
            // and sorted by status_id descending; the outer query then fetches those statuses.
            var sql1 = @"select " + (limit != null ? "top (" + limit.ToString() + ") " : "") + " [status_id] from home_timeline  where user_id = " + user_id.ToString() + " order by status_id desc";
            // "= any" matches each statuses id against the inner list. The outer select has no
            // order by, so rows come back in whatever order the database gives.
            string sql = @"select  * from statuses where id = any (" + sql1 + ")";
            var ret = new List<TweetView>();

            try
            {
                var com = new SqlCeCommand(sql, con);

                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                    {
                        // Each row triggers further queries for entities, the author and any
                        // retweeted tweet, so the cost grows with the number of rows returned.
                        var e = LoadEntity((long)rdr["id"]);
                        var tw = new Tweet((long)rdr["id"],
                            (DateTime)rdr["created_at"],
                            (string)rdr["text"],
                            (string)rdr["source"],
                            (bool)rdr["truncated"],
                            (bool)rdr["favorited"],
                            to_struct<long>(rdr["in_reply_to_status_id"]),
                            to_struct<long>(rdr["in_reply_to_user_id"]),
                            to_class<string>(rdr["in_reply_to_screen_name"]),
                            (bool)rdr["retweeted"],
                            (int)rdr["retweet_count"],
                            findUser((long)rdr["user_id"]),
                            e,
                            to_struct<long>(rdr["retweeted_status"]).bind(findTweet)
                            );
                        // Drops tweets that reply to the owner and keeps those with no reply
                        // target or a different one. Example with user_id 5: a reply to 5 is
                        // dropped, a reply to 7 is kept, a non-reply is kept. The limit applies
                        // before this filter, so fewer views than limit can come back.
                        if (tw.in_reply_to_user_id != user_id || tw.in_reply_to_user_id == null)
                            ret.Add(new TweetView(tw));
                    }
            }
            catch (SqlCeException e) { throw e; }
            return ret;
        }
        /// <summary>
        /// select tweets from database
        /// </summary>
        /// <param name="limit">the number of selecting</param>
        /// <param name="in_reply_to_user_id">the user to_id of selecting</param>
        /// <returns>a set of tweets</returns>
        public List<Tweet> LoadTweets(int? limit, long? in_reply_to_user_id)
        {
            // Builds an optional top clause and an optional reply filter. Example: LoadTweets(50,
            // 7) selects the 50 newest statuses by created_at whose in_reply_to_user_id is 7;
            // LoadTweets(null, null) reads the whole table, newest first.
            string sql =
@"select " + (limit != null ? "top (" + limit.ToString() + ") " : "") +
@"[id],[created_at],[text],[source],[truncated],[favorited],[in_reply_to_status_id],[in_reply_to_user_id],[in_reply_to_screen_name],[retweeted], [retweet_count], [user_id], [retweeted_status] " +
@" from statuses " + (in_reply_to_user_id.HasValue ?
@" where in_reply_to_user_id = " + in_reply_to_user_id.ToString() : "") +
@" order by created_at desc";
            List<Tweet> ret = new List<Tweet>();
            try
            {
                var com = new SqlCeCommand(sql, con);

                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                    {
                        // Tweets are rebuilt exactly as in findTweet, including the recursive load
                        // of a retweeted status.
                        var e = LoadEntity((long)rdr["id"]);
                        var tw = new Tweet(
                            (long)rdr["id"],
                            (DateTime)rdr["created_at"],
                            (string)rdr["text"],
                            (string)rdr["source"],
                            (bool)rdr["truncated"],
                            (bool)rdr["favorited"],
                            to_struct<long>(rdr["in_reply_to_status_id"]),
                            to_struct<long>(rdr["in_reply_to_user_id"]),
                            to_class<string>(rdr["in_reply_to_screen_name"]),
                            (bool)rdr["retweeted"],
                            (int)rdr["retweet_count"],
                            findUser((long)rdr["user_id"]),
                            e,
                            to_struct<long>(rdr["retweeted_status"]).bind(findTweet)
                            );
                        // Contains uses Tweet's own equality and scans ret once per row, so the
                        // cost grows with the square of the row count.
                        if (!ret.Contains(tw))
                            ret.Add(tw);
                    }
            }
            catch (SqlCeException e) { throw e; }
            return ret;
        }

        /// <summary>
        /// select list's timelines from database
        /// </summary>
        /// <param name="xs">target lists</param>
        /// <param name="limit">the number of selecting</param>
        public List<Tuple<Lists, List<Tweet>>> LoadListsTimelines(IEnumerable<Lists> xs, int? limit)
        {
            // Runs one query per list: the newest limit status ids linked to the list, then those
            // statuses, each rebuilt as in LoadHomeTimeline. An empty xs gives an empty result.
            var ret = new List<Tuple<Lists, List<Tweet>>>();
            foreach (var list in xs)
            {
                var sql1 = @"select " + (limit != null ? "top (" + limit.ToString() + ") " : "") + " [status_id] from lists_statuses  where list_id = " + list.id.ToString() + " order by status_id desc";
                var sql = @"select * from statuses where id = any (" + sql1 + ")";
                try
                {
                    var com = new SqlCeCommand(sql, con);
                    var tweets = new List<Tweet>();
                    using (var rdr = com.ExecuteReader())
                        while (rdr.Read())
                        {
                            var e = LoadEntity((long)rdr["id"]);
                            var t = new Tweet(
                                (long)rdr["id"],
                                (DateTime)rdr["created_at"],
                                (string)rdr["text"],
                                (string)rdr["source"],
                                (bool)rdr["truncated"],
                                (bool)rdr["favorited"],
                                to_struct<long>(rdr["in_reply_to_status_id"]),
                                to_struct<long>(rdr["in_reply_to_user_id"]),
                                to_class<string>(rdr["in_reply_to_screen_name"]),
                                (bool)rdr["retweeted"],
                                (int)rdr["retweet_count"],
                                findUser((long)rdr["user_id"]),
                                e, to_struct<long>(rdr["retweeted_status"]).bind(findTweet));
                            tweets.Add(t);
                        }
                    // Each list's tweets end up oldest first. Example with limit 3 and linked ids
                    // 10, 20, 30 and 40: ids 40, 30 and 20 are picked by status_id, then ordered
                    // by created_at, oldest first.
                    tweets = tweets.OrderBy(t => t.created_at).ToList();
                    // Each result pairs the list object passed in with its tweets, in the order xs
                    // yields the lists.
                    ret.Add(Tuple.Create(list, tweets));
                }
                catch (SqlCeException e) { throw e; }
            }
            return ret;
        }
        #endregion

        #region Lists methods

        /// <summary>
        /// Reads every stored list, most recently created first. uri is rebuilt as a relative Uri,
        /// and mode goes through Lists.mode_parse, whose result is unwrapped with Value.
        /// </summary>
        public List<Lists> LoadLists()
        {
            string sql = @"select [slug],[name],[uri],[subscriber_count],[id],[member_count],[created_at],[mode],[full_name],[description] from lists_all  order by created_at desc";
            var ret = new List<Lists>();
            try
            {
                var com = new SqlCeCommand(sql, con);
                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                        ret.Add(new Lists(
                            (string)rdr["slug"],
                            (string)rdr["name"],
                            new Uri((string)rdr["uri"], UriKind.Relative),
                            (long)rdr["subscriber_count"],
                            (long)rdr["id"],
                            (long)rdr["member_count"],
                            Lists.mode_parse((string)rdr["mode"]).Value,
                            (DateTime)rdr["created_at"],
                            (string)rdr["full_name"],
                            to_class<string>(rdr["description"])));
                return ret;
            }
            catch (SqlCeException e) { throw e; }
        }
        /// <summary>
        /// Maps the current row of a reader that is already positioned on a users row, using the
        /// same column rules as findUser; the reader must include every one of these columns.
        /// </summary>
        private static user read_user(SqlCeDataReader rdr)
        {
            return new user((long)rdr["id"], (string)rdr["name"], (string)rdr["screen_name"], to_class<string>(rdr["location"]),
                 to_class<string>(rdr["description"]), (string)rdr["profile_image_url"], (string)rdr["profile_image_url_https"],
                 to_class<string>(rdr["url"]), (bool)rdr["protected"], (int)rdr["followers_count"],
                 new color((string)rdr["profile_background_color"]),
                 new color((string)rdr["profile_text_color"]), new color((string)rdr["profile_link_color"]),
                 new color((string)rdr["profile_sidebar_fill_color"]), new color((string)rdr["profile_sidebar_border_color"]),
                 (int)rdr["friends_count"], (DateTime)rdr["created_at"], (int)rdr["favourites_count"],
                 to_struct<int>(rdr["utc_offset"]),
                 to_class<string>(rdr["time_zone"]), (string)rdr["profile_background_image_url"],
                 (string)rdr["profile_background_image_url_https"], (bool)rdr["profile_background_tile"],
                 (bool)rdr["profile_use_background_image"], (bool)rdr["geo_enabled"], (bool)rdr["verified"],
                 (int)rdr["statuses_count"], (string)rdr["lang"], (bool)rdr["contributors_enabled"],
                 to_struct<bool>(rdr["follow_request_sent"]), (int)rdr["listed_count"],
                 (bool)rdr["show_all_inline_media"], (bool)rdr["default_profile"], (bool)rdr["default_profile_image"],
                 (bool)rdr["is_translator"]);
        }

        /// <summary>
        /// Selects user_id from blocking_users rows whose id equals the argument and resolves each
        /// with findUser. A user with no users row comes back as a null entry, whereas
        /// LoadFollowers skips such ids.
        /// </summary>
        public List<user> LoadBlockUsers(long id)
        {
            var sql = @"select [user_id] from blocking_users where id = " + id.ToString();
            var ret = new List<user>();
            try
            {
                var com = new SqlCeCommand(sql, con);
                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                        ret.Add(findUser((long)rdr["user_id"]));

                return ret;
            }
            catch (SqlCeException e) { throw e; }
        }
        /// <summary>
        /// Called only from the constructor, after followers exists. It reads friend_id from every
        /// friends row, so pairs stored under any user_id are all included.
        /// </summary>
        private void LoadFollowers()
        {
            var sql = @"select [friend_id] from friends";
            try
            {
                var com = new SqlCeCommand(sql, con);
                using (var rdr = com.ExecuteReader())
                    while (rdr.Read())
                    {
                        // Friend ids without a users row are skipped rather than added as null.
                        var u = findUser((long)rdr["friend_id"]);
                        if(u != null)
                            followers.Add(u);
                    }
            }
            catch (SqlCeException e) { throw e; }
        }
        #endregion

        #region Insert to DataBase

        /// <summary>
        /// Binds every users column for both the insert and the update text in writeToDB(user),
        /// which use the same parameter names. Booleans go in as 1 or 0 via b2i, colours as their
        /// ToString text, and nullable fields through dbnull_cast, so missing values become SQL
        /// NULL.
        /// </summary>
        void build_sql_parameters(SqlCeCommand cmd, user user)
        {
            Func<bool, int> b2i = b => b ? 1 : 0;
            cmd.Parameters.AddWithValue("@id", user.id);
            cmd.Parameters.AddWithValue("@name", user.name);
            cmd.Parameters.AddWithValue("@screen_name", user.screen_name);
            cmd.Parameters.AddWithValue("@location", dbnull_cast(user.location));
            cmd.Parameters.AddWithValue("@description", dbnull_cast(user.description));
            cmd.Parameters.AddWithValue("@profile_image_url", user.profile_image_url);
            cmd.Parameters.AddWithValue("@profile_image_url_https", user.profile_image_url_https);
            cmd.Parameters.AddWithValue("@url", dbnull_cast(user.url));
            cmd.Parameters.AddWithValue("@protected", b2i(user.is_protected));
            cmd.Parameters.AddWithValue("@followers_count", user.followers_count);
            cmd.Parameters.AddWithValue("@profile_background_color", user.profile_background_color.ToString());
            cmd.Parameters.AddWithValue("@profile_text_color", user.profile_text_color.ToString());
            cmd.Parameters.AddWithValue("@profile_link_color", user.profile_link_color.ToString());
            cmd.Parameters.AddWithValue("@profile_sidebar_fill_color", user.profile_sidebar_fill_color.ToString());
            cmd.Parameters.AddWithValue("@profile_sidebar_border_color", user.profile_sidebar_border_color.ToString());
            cmd.Parameters.AddWithValue("@friends_count", user.friends_count);
            cmd.Parameters.AddWithValue("@created_at", user.created_at);
            cmd.Parameters.AddWithValue("@favourites_count", user.favourites_count);
            // utc_offset is a nullable struct and uses the struct overload of dbnull_cast;
            // time_zone is a string and uses the class overload.
            cmd.Parameters.AddWithValue("@utc_offset", dbnull_cast(user.utc_offset));
            cmd.Parameters.AddWithValue("@time_zone", dbnull_cast(user.time_zone));
            cmd.Parameters.AddWithValue("@profile_background_image_url", user.profile_background_image_url);
            cmd.Parameters.AddWithValue("@profile_background_image_url_https", user.profile_background_image_url_https);
            cmd.Parameters.AddWithValue("@profile_background_tile", b2i(user.profile_background_tile));
            cmd.Parameters.AddWithValue("@profile_use_background_image", b2i(user.profile_use_background_image));
            cmd.Parameters.AddWithValue("@geo_enabled", b2i(user.geo_enabled));
            cmd.Parameters.AddWithValue("@verified", b2i(user.verified));
            cmd.Parameters.AddWithValue("@statuses_count", user.statuses_count);
            cmd.Parameters.AddWithValue("@lang", user.lang);
            cmd.Parameters.AddWithValue("@contributors_enabled", b2i(user.contributors_enabled));
            cmd.Parameters.AddWithValue("@follow_request_sent", dbnull_cast(user.follow_request_sent));
            cmd.Parameters.AddWithValue("@listed_count", user.listed_count);
            cmd.Parameters.AddWithValue("@show_all_inline_media", b2i(user.show_all_inline_media));
            cmd.Parameters.AddWithValue("@default_profile", b2i(user.default_profile));
            cmd.Parameters.AddWithValue("@default_profile_image", b2i(user.default_profile_image));
            cmd.Parameters.AddWithValue("@is_translator", b2i(user.is_translator));
        }
        /// <summary>
        /// Same scheme for statuses: flags as 1 or 0, absent reply fields as NULL, and the author
        /// stored only by id, so the user row has to be written separately, as writeToDB(Tweet)
        /// does first.
        /// </summary>
        void build_sql_parameters(SqlCeCommand cmd, Tweet tweet)
        {
            Func<bool, int> b2i = b => b ? 1 : 0;
            cmd.Parameters.AddWithValue("@id", tweet.id);
            cmd.Parameters.AddWithValue("@created_at", tweet.created_at);
            cmd.Parameters.AddWithValue("@text", tweet.text);
            cmd.Parameters.AddWithValue("@source", tweet.source);
            cmd.Parameters.AddWithValue("@truncated", b2i(tweet.truncated));
            cmd.Parameters.AddWithValue("@favorited", b2i(tweet.favorited));
            cmd.Parameters.AddWithValue("@in_reply_to_status_id",	dbnull_cast(tweet.in_reply_to_status_id));
            cmd.Parameters.AddWithValue("@in_reply_to_user_id",		dbnull_cast(tweet.in_reply_to_user_id));
            cmd.Parameters.AddWithValue("@in_reply_to_screen_name", dbnull_cast(tweet.in_reply_to_screen_name));
            cmd.Parameters.AddWithValue("@retweeted", b2i(tweet.retweeted));
            cmd.Parameters.AddWithValue("@retweet_count", tweet.retweet_count);
            cmd.Parameters.AddWithValue("@user_id", tweet.user.id);
            // retweeted_status is stored as the retweeted tweet's id, or NULL when there is none;
            // findTweet follows this id back when loading.
            cmd.Parameters.AddWithValue("@retweeted_status", dbnull_cast(tweet.retweeted_status.bind(t => t.id as long?)));
        }
        /// <summary>
        /// Shared by the insert and the update statement in writeToDB(Lists). uri is stored as text
        /// and read back as a relative Uri by LoadLists; mode is stored from mode_string and parsed
        /// back with mode_parse.
        /// </summary>
        void build_sql_parameters(SqlCeCommand cmd, Lists lists)
        {
            var ps = cmd.Parameters;
            ps.AddWithValue("@slug", lists.slug);
            ps.AddWithValue("@name", lists.name);
            ps.AddWithValue("@uri", lists.uri.ToString());
            ps.AddWithValue("@subscriber_count", lists.subscriber_count);
            ps.AddWithValue("@id", lists.id);
            ps.AddWithValue("@member_count", lists.member_count);
            ps.AddWithValue("@created_at", lists.created_at);
            ps.AddWithValue("@mode", lists.mode_string);
            ps.AddWithValue("@full_name", lists.full_name);
            ps.AddWithValue("@description", dbnull_cast(lists.description));
        }

#region helper functions
        /// <summary>
        /// Writes the four entity kinds in the order mentions, urls, hashtags, media. The
        /// &amp;&amp; chain stops at the first false, so a duplicate error among the urls skips
        /// hashtags and media. The mentions writer never returns false, so urls always run.
        /// </summary>
        private bool writeToDB(long id, Entities entity)
        {
            return writeToDB(id, entity.mentions)
             && writeToDB(id, entity.urls)
             && writeToDB(id, entity.hashtags)
             && writeToDB(id, entity.medias);
        }

        /// <summary>
        /// Upserts each url entity keyed on the owner id and begin_offset: a matching row is
        /// updated in place, otherwise a new one is inserted. A null list counts as success. On the
        /// duplicate error code it returns false at once, leaving later entries unwritten; any
        /// other SqlCeException is rethrown.
        /// </summary>
        private bool writeToDB(long id, List<EntityUrl> us)
        {
            if(us == null)
                return true;

            foreach (var t in us)
            {
                try
                {
                    // The reader stays open while the update or insert runs on the same connection
                    // inside this using block.
                    using (var reader = new SqlCeCommand("select [id] from entity_urls where id = " + id.ToString() + "   and begin_offset = " + t.begin_offset.ToString(), con).ExecuteReader())
                    {
                        SqlCeCommand cmd = null;
                        if (reader.Read())
                        {
                            var sql = @"update entity_urls set " +
                                 @"  id = @id," +
                                 @"  begin_offset = @begin_offset," +
                                 @"  end_offset = @end_offset," +
                                 @"  url = @url," +
                                 @"  display_url = @display_url," +
                                 @"  expanded_url = @expanded_url " +
                                 @" where id = " + id.ToString() +
                                 @"    and begin_offset = " + t.begin_offset.ToString();
                            cmd = new SqlCeCommand(sql, con);
                        }
                        else
                            cmd = new SqlCeCommand("insert into entity_urls (id, begin_offset, end_offset, url, display_url, expanded_url) " +
                                 "values (@id, @begin_offset, @end_offset, @url, @display_url, @expanded_url) ", con);
                        // Update and insert use the same parameter names, so one set of bindings
                        // serves both.
                        cmd.Parameters.AddWithValue("@id", id);
                        cmd.Parameters.AddWithValue("@begin_offset", t.begin_offset);
                        cmd.Parameters.AddWithValue("@end_offset", t.end_offset);
                        cmd.Parameters.AddWithValue("@url", t.url.entity.ToString());
                        cmd.Parameters.AddWithValue("@display_url", t.display);
                        cmd.Parameters.AddWithValue("@expanded_url", t.expanded.ToString());
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlCeException e)
                {
                    if (e.NativeError == 25016)
                        return false;
                    else
                        throw e;
                }
            }
            return true;
        }
        /// <summary>
        /// Same upsert as for urls, but a duplicate error is swallowed and the loop moves on to the
        /// next mention, so this writer only ever returns true or throws.
        /// </summary>
        private bool writeToDB(long id, List<EntityMention> mentions)
        {
            if(mentions == null)
                       return true;

            foreach (var t in mentions)
            {
                try
                {
                    using (var reader = new SqlCeCommand("select [id] from entity_mentions where id = " + id.ToString() + "   and begin_offset = " + t.begin_offset.ToString(), con).ExecuteReader())
                    {
                        SqlCeCommand cmd = null;
                        if (reader.Read())
                        {
                            var sql = @"update entity_mentions set " +
                                 @"  id = @id," +
                                 @"  begin_offset = @begin_offset," +
                                 @"  end_offset = @end_offset," +
                                 @"  user_id = @user_id," +
                                 @"  name = @name," +
                                 @"  screen_name = @screen_name " +
                                 @" where id = " + id.ToString() +
                                 @"    and begin_offset = " + t.begin_offset.ToString();
                            cmd = new SqlCeCommand(sql, con);
                        }
                        else
                            cmd = new SqlCeCommand("insert into entity_mentions (id, begin_offset, end_offset, user_id, name, screen_name) " +
                                                "values (@id, @begin_offset, @end_offset, @user_id, @name, @screen_name)", con);
                        // Offsets and screen name are taken from the screen_name index entity,
                        // matching how LoadEntityMentions rebuilds it.
                        cmd.Parameters.AddWithValue("@id",               id);
                        cmd.Parameters.AddWithValue("@begin_offset",     t.screen_name.begin_offset);
                        cmd.Parameters.AddWithValue("@end_offset",       t.screen_name.end_offset);
                        cmd.Parameters.AddWithValue("@user_id",          t.user_id);
                        cmd.Parameters.AddWithValue("@name",             t.name);
                        cmd.Parameters.AddWithValue("@screen_name",      t.screen_name.entity);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlCeException e)
                {
                    if (e.NativeError != 25016)
                        throw e;
                }
            }
            return true;
        }
        /// <summary>
        /// Upsert keyed on the owner id and begin_offset, storing the hashtag text from
        /// t.text.entity. A duplicate error returns false at once and leaves any remaining hashtags
        /// unwritten.
        /// </summary>
        private bool writeToDB(long id, List< EntityHashtag> ts)
        {
            if(ts == null)
                return true;

            foreach (var t in ts)
            {
                try
                {
                    var sql1 = "select [id] from entity_hashtags where id = " + id.ToString() + "   and begin_offset = " + t.begin_offset.ToString();
                    using (var reader = new SqlCeCommand(sql1, con).ExecuteReader())
                    {
                        SqlCeCommand cmd = null;
                        if (reader.Read())
                        {
                            var sql = @"update entity_hashtags set " +
                                 @"  id = @id," +
                                 @"  text = @text," +
                                 @"  begin_offset = @begin_offset," +
                                 @"  end_offset = @end_offset " +
                                 @" where id = " + id.ToString() +
                                 @"    and begin_offset = " + t.begin_offset.ToString();
                            cmd = new SqlCeCommand(sql, con);
                        }
                        else
                            cmd = new SqlCeCommand("insert into entity_hashtags (id, text, begin_offset, end_offset) " +
                                                "values (@id, @text, @begin_offset, @end_offset)", con);
                        cmd.Parameters.AddWithValue("@id",           id);
                        cmd.Parameters.AddWithValue("@text",         t.text.entity);
                        cmd.Parameters.AddWithValue("@begin_offset", t.begin_offset);
                        cmd.Parameters.AddWithValue("@end_offset",   t.end_offset);
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlCeException e)
                {
                    if (e.NativeError == 25016)
                        return false;
                    else
                        throw e;
                }
            }
            return true;
        }
        /// <summary>
        /// Upsert keyed on the owner id and begin_offset; media_id holds the media entity's own id.
        /// Each of the four sizes is split into h, w and resize-text columns, which LoadEntityMedia
        /// puts back together.
        /// </summary>
        private bool writeToDB(long id, List<EntityMedia> ms)
        {
            if(ms == null)
                return true;

            foreach (var t in ms)
            {
                var sql1 = "select [id] from entity_media where id = " + id.ToString() + "   and begin_offset = " + t.begin_offset.ToString();
                try
                {
                    using (var reader = new SqlCeCommand(sql1, con).ExecuteReader())
                    {
                        SqlCeCommand cmd = null;
                        if (reader.Read())
                        {
                            var sql = @"update entity_media set " +
                                 @"  id = @id," +
                                 @"  type = @type," +
                                 @"  begin_offset = @begin_offset," +
                                 @"  end_offset = @end_offset," +
                                 @"  url = @url," +
                                 @"  media_url = @media_url," +
                                 @"  media_url_https = @media_url_https," +
                                 @"  display_url = @display_url," +
                                 @"  expanded_url = @expanded_url," +
                                 @"  thumb_h = @thumb_h," +
                                 @"  thumb_w = @thumb_w," +
                                 @"  thumb_resize = @thumb_resize," +
                                 @"  large_h = @large_h," +
                                 @"  large_w = @large_w," +
                                 @"  large_resize = @large_resize," +
                                 @"  medium_h = @medium_h," +
                                 @"  medium_w = @medium_w," +
                                 @"  medium_resize = @medium_resize," +
                                 @"  small_h = @small_h," +
                                 @"  small_w = @small_w," +
                                 @"  small_resize = @small_resize," +
                                 @"  media_id = @media_id " +
                                 @" where id = " + id.ToString() +
                                 @"    and begin_offset = " + t.begin_offset.ToString();
                            cmd = new SqlCeCommand(sql, con);
                        }
                        else
                            cmd = new SqlCeCommand("insert into entity_media (id, type, begin_offset, end_offset, url, media_url, media_url_https, display_url, expanded_url, thumb_h, thumb_w, thumb_resize, large_h, large_w, large_resize, medium_h, medium_w, medium_resize, small_h, small_w, small_resize, media_id) " +
                                                "values (@id, @type, @begin_offset, @end_offset, @url, @media_url, @media_url_https, @display_url, @expanded_url, @thumb_h, @thumb_w, @thumb_resize, @large_h, @large_w, @large_resize, @medium_h, @medium_w, @medium_resize, @small_h, @small_w, @small_resize, @media_id) ", con);
                        // Parameters are bound by name, not position, so their order here need not
                        // follow the column lists.
                        cmd.Parameters.AddWithValue("@id",			    id);
				        cmd.Parameters.AddWithValue("@media_id",		t.id);
				        // The type is stored as its ToString text, and LoadEntityMedia returns
				        // only rows whose text is photo.
				        cmd.Parameters.AddWithValue("@type",			t.type.ToString());
				        cmd.Parameters.AddWithValue("@begin_offset",	t.begin_offset);
				        cmd.Parameters.AddWithValue("@end_offset",	    t.end_offset);
				        cmd.Parameters.AddWithValue("@url",			    t.url.entity.ToString());
				        cmd.Parameters.AddWithValue("@media_url",       t.media_url.ToString());
				        cmd.Parameters.AddWithValue("@media_url_https",	t.media_url_https.ToString());
                        cmd.Parameters.AddWithValue("@display_url",		t.display_url);
				        cmd.Parameters.AddWithValue("@expanded_url",	t.expanded_url.ToString());
				        cmd.Parameters.AddWithValue("@thumb_h",	        t.sizes.thumb.h);
				        cmd.Parameters.AddWithValue("@thumb_w",	        t.sizes.thumb.w);
				        cmd.Parameters.AddWithValue("@thumb_resize",	    t.sizes.thumb.resize.ToString());
				        cmd.Parameters.AddWithValue("@large_h",	        t.sizes.large.h);
				        cmd.Parameters.AddWithValue("@large_w",	        t.sizes.large.w);
				        cmd.Parameters.AddWithValue("@large_resize",	    t.sizes.large.resize.ToString());
				        cmd.Parameters.AddWithValue("@medium_h",	        t.sizes.medium.h);
				        cmd.Parameters.AddWithValue("@medium_w",	        t.sizes.medium.w);
				        cmd.Parameters.AddWithValue("@medium_resize",	t.sizes.medium.resize.ToString());
				        cmd.Parameters.AddWithValue("@small_h",	        t.sizes.small.h);
				        cmd.Parameters.AddWithValue("@small_w",	        t.sizes.small.w);
				        cmd.Parameters.AddWithValue("@small_resize",	    t.sizes.small.resize.ToString());
				        cmd.ExecuteNonQuery();
                    }
                }
                catch (SqlCeException e)
                {
                    // Returning false here leaves the media entries after the failing one
                    // unwritten.
                    if (e.NativeError == 25016)
                        return false;
                    else
                        throw e;
                }
            }
            return true;
        }
#endregion

        /// <summary>
        /// Removes the view with this id from tweets under its lock. Only if one was found is the
        /// statuses row deleted and the tweet removed from every list timeline. A tweet that exists
        /// only in the database or only in a list timeline makes the method return false and is
        /// left in place.
        /// </summary>
        public bool deleteTweet(long tweet_id)
        {
            TweetView d;
            // remove_if's result is used as the removed view, null when nothing matched.
            lock (tweets) d = tweets.remove_if(t => t.id == tweet_id);
            if (d != null)
            {
                deleteTweetFromDB(tweet_id);
                // Locks list_timelines and then each inner collection, as the Add paths do.
                lock (list_timelines)
                    foreach (var item in list_timelines)
                        lock (item.Item2) item.Item2.remove_if(t => t.id == tweet_id);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Runs a single delete on statuses; rows in entity, home_timeline and lists_statuses
        /// tables that carry the id are not part of this statement. Returns true or throws.
        /// </summary>
        private bool deleteTweetFromDB(long tweet_id)
        {
            var sql = @"delete from statuses where id = " + tweet_id.ToString();
            try
            {
                var cmd = new SqlCeCommand(sql, con);
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e){throw e;}
        }
        /// <summary>
        /// change a favorited property of the given tweet object's id to 'fav'
        /// </summary>
        /// <param name="tweet_id"> a target tweet's id </param>
        /// <param name="fav">the flag of favoritness. true = favorited.</param>
        /// <returns>success flag. true = success.</returns>
        public bool favorite(long tweet_id, bool fav)
        {
            // Sets favorited in statuses first. Then, if a view for the tweet is in tweets, it is
            // removed and a fresh TweetView built from the reloaded row is appended, so bound
            // views pick up the new flag, and the refreshed view moves to the end. Returns true
            // unless an exception is thrown, even if no row has this id.
            var sql = @"update statuses set "+
                @" favorited = @favorited" +
                @" where id = " + tweet_id.ToString();
            try
            {
                var cmd = new SqlCeCommand(sql, con);
                // fav is bound as a bool here, whereas the other writers send flags as 1 or 0.
                cmd.Parameters.AddWithValue("@favorited", fav);
                cmd.ExecuteNonQuery();

                // Under the tweets lock, remove_if yields the removed view or nothing; findTweet
                // is called only when a view was removed, and a new view is added only when the
                // tweet was found.
                lock (tweets)
                    tweets.remove_if(t => t.id == tweet_id).bind(_ => 
                        findTweet(tweet_id).bind(t => 
                        {
                            tweets.Add(new TweetView(t));
                            return t; }));
            }
            catch (SqlCeException e) { throw e;}
            return true;
        }
        /// <summary>
        /// udpate or insert given user object to database
        /// </summary>
        /// <param name="user">a target user object for the updating or inserting</param>
        /// <returns>success flag. true = success.</returns>
        private bool writeToDB(user user)
        {
            // Upserts one users row: select by id, then update if found or insert if not, both
            // bound by build_sql_parameters. Returns true only for a fresh insert; an update gives
            // false, as does the duplicate error, which is not rethrown. Example: writing the same
            // user twice returns true, then false.
            bool new_insert = true;
            try
            {
                // The select and the write are two separate commands, so a row with the same id
                // inserted between them shows up as the duplicate error handled below.
                using(var reader = new SqlCeCommand("select [id] from users where id = " + user.id.ToString(), con).ExecuteReader())
                {
                    SqlCeCommand cmd = null;
                    if (reader.Read())
                    {
                        var sql = @"update users set " +
                            @"   id = @id," +
                            @"   name = @name," +
                            @"   screen_name = @screen_name," +
                            @"   location = @location," +
                            @"   description = @description," +
                            @"   profile_image_url = @profile_image_url," +
                            @"   profile_image_url_https = @profile_image_url_https," +
                            @"   url = @url," +
                            @"   protected = @protected," +
                            @"   followers_count = @followers_count," +
                            @"   profile_background_color = @profile_background_color," +
                            @"   profile_text_color = @profile_text_color," +
                            @"   profile_link_color = @profile_link_color," +
                            @"   profile_sidebar_fill_color = @profile_sidebar_fill_color," +
                            @"   profile_sidebar_border_color = @profile_sidebar_border_color," +
                            @"   friends_count = @friends_count," +
                            @"   created_at = @created_at," +
                            @"   favourites_count = @favourites_count," +
                            @"   utc_offset = @utc_offset," +
                            @"   time_zone = @time_zone," +
                            @"   profile_background_image_url = @profile_background_image_url," +
                            @"   profile_background_image_url_https = @profile_background_image_url_https," +
                            @"   profile_background_tile = @profile_background_tile," +
                            @"   profile_use_background_image = @profile_use_background_image," +
                            @"   geo_enabled = @geo_enabled," +
                            @"   verified = @verified," +
                            @"   statuses_count = @statuses_count," +
                            @"   lang = @lang," +
                            @"   contributors_enabled = @contributors_enabled," +
                            @"   follow_request_sent = @follow_request_sent," +
                            @"   listed_count = @listed_count," +
                            @"   show_all_inline_media = @show_all_inline_media," +
                            @"   default_profile = @default_profile," +
                            @"   default_profile_image = @default_profile_image," +
                            @"   is_translator = @is_translator " +
                            @" where id = " + user.id;
                        cmd = new SqlCeCommand(sql, con);
                        // Marks the update path, so the method reports false.
                        new_insert = false;
                    }
                    else
                    {
                        var sql = "insert into users (id, name, screen_name, location, description, profile_image_url, profile_image_url_https, url, " +
                            " protected, followers_count, profile_background_color, profile_text_color, profile_link_color, profile_sidebar_fill_color, profile_sidebar_border_color, " +
                            " friends_count, created_at, favourites_count, utc_offset, time_zone, profile_background_image_url, profile_background_image_url_https, profile_background_tile, profile_use_background_image, geo_enabled, verified, statuses_count, lang, contributors_enabled, follow_request_sent, listed_count, show_all_inline_media, default_profile, default_profile_image, is_translator)" +
                            " values (@id, @name, @screen_name, @location, @description, @profile_image_url, @profile_image_url_https, @url, " +
                            " @protected, @followers_count, @profile_background_color, @profile_text_color, @profile_link_color, @profile_sidebar_fill_color, @profile_sidebar_border_color, " +
                            " @friends_count, @created_at, @favourites_count, @utc_offset, @time_zone, " +
                            " @profile_background_image_url, @profile_background_image_url_https, @profile_background_tile, @profile_use_background_image, " +
                            " @geo_enabled, @verified, @statuses_count, @lang, @contributors_enabled, @follow_request_sent, @listed_count, " +
                            " @show_all_inline_media, @default_profile, @default_profile_image, @is_translator)";
                        cmd = new SqlCeCommand(sql, con);
                    }
                    // Both statement texts use the same parameter names, so one binding call
                    // serves either branch.
                    build_sql_parameters(cmd, user);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016)//duplicate
                    return false;//もう存在している
                else{throw e;}//SQLに失敗した
            }
            return new_insert;
        }
        /// <summary>
        /// ブロックしたユーザーのidをDBにInsertする
        /// </summary>
        private bool writeBlockUserToDB(long user_id)
        {
            // Tries a plain insert of the id. When that hits the duplicate error, it runs an
            // update that sets id to its own value and returns false. A fresh insert returns true;
            // other errors are rethrown.
            var tName = "blocking_users";
            var sql0 = @"insert into " + tName + " (id) values (@id)";
            try
            {
                var cmd0 = new SqlCeCommand(sql0, con);
                cmd0.Parameters.AddWithValue("@id", user_id);
                cmd0.ExecuteNonQuery();
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016) {
                    var sql = @"update " + tName + " set " +
                               @"  id = @id" +
                               @" where id = " + user_id.ToString();
                    var cmd = new SqlCeCommand(sql, con);
                    cmd.Parameters.AddWithValue("@id", user_id);
                    cmd.ExecuteNonQuery();
                    return false;
                }
                else throw e;
            }
            return true;
        }
        /// <summary>
        /// フォローしているユーザーをインサートするメソッド
        /// </summary>
        /// <param name="user_id">フォローしている方(自分)のid</param>
        /// <param name="friend_id">フォローしているユーザーのid</param>
        private bool writeToDBFriend(long user_id, long friend_id)
        {
            // Upserts the user_id and friend_id pair in friends. Returns true only when the pair
            // was newly inserted, and false when it already existed or the duplicate error
            // occurred.
            bool new_insert = true;
            try
            {
                using (var reader = new SqlCeCommand("select [user_id] from friends where user_id   = " + user_id.ToString() +
                                                                                    "   and friend_id = " + friend_id.ToString(), con).ExecuteReader())
                {
                    SqlCeCommand cmd = null;
                    if (reader.Read())
                    {
                        var sql = @"update friends set " +
                            @"  user_id = @user_id," +
                            @"  friend_id = @friend_id " +
                            @" where user_id   = " + user_id.ToString() +
                            @"    and friend_id = " + friend_id.ToString();
                        cmd = new SqlCeCommand(sql, con);
                        // An existing pair marks the result false, which keeps AddFollowers from
                        // adding the friend to followers again.
                        new_insert = false;
                    }
                    else
                        cmd = new SqlCeCommand("insert into friends (user_id, friend_id) " +
                            "values (@user_id, @friend_id)", con);
                    cmd.Parameters.AddWithValue("@user_id", user_id);
                    cmd.Parameters.AddWithValue("@friend_id", friend_id);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016)//duplicate
                    return false;//もう存在している
                else { throw e; }//SQLに失敗した
            }
            return new_insert;
        }
        /// <summary>
        /// Writes sender and recipient users, then the entities under the message id, then upserts
        /// direct_messages. The results of the user and entity writes are not used. Returns true
        /// for both insert and update, and false only on the duplicate error.
        /// </summary>
        private bool writeToDB(DirectMessage dm)
        {
            writeToDB(dm.sender);
            writeToDB(dm.recipient);
            // A null entity skips the entity rows, while sender and recipient are dereferenced
            // without a check and must be set.
            if(dm.entity != null)
                writeToDB(dm.id, dm.entity);
            try
            {
                using(var reader = new SqlCeCommand("select [id] from direct_messages where id = " + dm.id.ToString(), con).ExecuteReader())
                {
                    SqlCeCommand cmd = null;
                    if (reader.Read())
                    {
                        var sql = @"update direct_messages set " +
                            @"  id = @id," +
                            @"  created_at = @created_at," +
                            @"  text = @text," +
                            @"  sender = @sender," +
                            @"  recipient = @recipient" +
                            @" where id = " + dm.id.ToString();
                        cmd = new SqlCeCommand(sql, con);
                    }
                    else {
                        var sql = "insert into direct_messages (id, created_at, text, sender, recipient) " +
                            "values (@id, @created_at, @text, @sender, @recipient) ";
                        cmd = new SqlCeCommand(sql, con);
                    }
                    cmd.Parameters.AddWithValue("@id", dm.id);
                    cmd.Parameters.AddWithValue("@created_at", dm.created_at);
                    cmd.Parameters.AddWithValue("@text", dm.text);
                    // Only the ids of sender and recipient are stored; LoadDirectMessages resolves
                    // them back through findUser.
                    cmd.Parameters.AddWithValue("@sender", dm.sender.id);
                    cmd.Parameters.AddWithValue("@recipient", dm.recipient.id);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016)//duplicate
                    return false;//もう存在している
                else{throw e;}//SQLに失敗した
            }
            return true;
        }

        /// <summary>
        /// Inserts first and updates on the duplicate error, instead of selecting first: a new list
        /// returns true, while an existing one is overwritten with the given values and returns
        /// false.
        /// </summary>
        private bool writeToDB(Lists lists)
        {
            // The update text is built in advance but used only in the duplicate branch.
            var sql1 = @"update lists_all set " +
				        @"  slug = @slug," +
				        @"  name = @name," +
				        @"  uri = @uri," +
				        @"  subscriber_count = @subscriber_count," +
				        @"  id = @id," +
				        @"  member_count = @member_count," +
				        @"  created_at = @created_at," +
				        @"  mode = @mode," +
				        @"  full_name = @full_name," +
				        @"  description = @description" +
				        @" where id = " + lists.id;

            var sql2 = @"insert into lists_all (slug, name, uri, subscriber_count, id, member_count, created_at, mode, full_name, description) " +
				        @" values (@slug, @name, @uri, @subscriber_count, @id, @member_count, @created_at, @mode, @full_name, @description)";

            try
            {
                var cmd = new SqlCeCommand(sql2, con);
                build_sql_parameters(cmd, lists);
                cmd.ExecuteNonQuery();
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016)
                {
                    try
                    {
                        // The retry binds a fresh command with the same parameters, since the
                        // failed insert command is not reused.
                        var cmd = new SqlCeCommand(sql1, con);
                        build_sql_parameters(cmd, lists);
                        cmd.ExecuteNonQuery();
                    }
                    catch (SqlCeException e2) { throw e2; }
                    return false;
                }
                else { throw e; }
            }
            return true;
        }
        /// <summary>
        /// Adds a list and status link only if the pair is absent; an existing pair is left as it
        /// is and false is returned. There is no update branch because the row has no other
        /// columns.
        /// </summary>
        private bool writeListStatusToDB(long list_id, long status_id)
        {
            bool new_insert = true;
            var tName = "lists_statuses";
            try
            {
                using (var reader = new SqlCeCommand("select [list_id] from " + tName + " where "
                                                                                    + "   list_id = " + list_id.ToString()
                                                                                    + "   and status_id = " + status_id.ToString(), con).ExecuteReader())
                {
                    if (reader.Read())
                        new_insert = false;
                    else
                    {
                        var sql = "insert into " + tName + " (list_id, status_id) " +
                            " values (@list_id, @status_id)";
                        var cmd = new SqlCeCommand(sql, con);
                        cmd.Parameters.AddWithValue("@list_id", list_id);
                        cmd.Parameters.AddWithValue("@status_id", status_id);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016)
                    return false;
                else
                    throw e;
            }
            return new_insert;
        }
        /// <summary>
        /// Plain insert into list_subscribes: true for a new pair, false when the duplicate error
        /// reports that the pair already exists, and other errors rethrown.
        /// </summary>
        private bool writeToDB(long user_id, long list_id)
        {
            var sql0 = @" insert into list_subscribes (user_id, list_id) " +
                @" values (@user_id, @list_id)";
            try
            {
                var cmd0 = new SqlCeCommand(sql0, con);
                cmd0.Parameters.AddWithValue("@user_id", user_id);
                cmd0.Parameters.AddWithValue("@list_id", list_id);
                cmd0.ExecuteNonQuery();
                return true;
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016)
                    return false;
                else
                    throw e;
            }
        }

        /// <summary>
        /// Upserts the home_timeline link for this user and tweet, then writes the tweet with
        /// writeToDB(tw). The link is written before the statuses row; on a duplicate error the
        /// method returns false without writing the tweet. Otherwise it returns true whatever
        /// writeToDB(tw) reports.
        /// </summary>
        private bool writeToDB(user user, Tweet tw)
        {
            var sql0 = @"select [user_id] from home_timeline  where user_id = " + user.id +
                "   and status_id = " + tw.id;
            try{
                using(var reader = new SqlCeCommand(sql0, con).ExecuteReader())
                {
                    SqlCeCommand cmd = null;
                    if (reader.Read())
                    {
                        var sql = "update home_timeline set " +
                            @"   user_id = @user_id," +
                            @"   status_id = @status_id" +
                            @" where user_id = " + user.id +
                            @"   and status_id = " + tw.id;
                            cmd = new SqlCeCommand(sql, con);
                    }
                    else
                    {
                        var sql = @"insert into " +
                            @" home_timeline (user_id, status_id) " +
                            @" values (@user_id, @status_id)";
                            cmd = new SqlCeCommand(sql, con);
                    }
                    cmd.Parameters.AddWithValue("@user_id", user.id);
                    cmd.Parameters.AddWithValue("@status_id", tw.id);
                    cmd.ExecuteNonQuery();
                }
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016)
                    return false;
                else
                    throw e;
            }
            // The tweet write comes after the link, and whether it inserted or updated is not
            // passed on.
            writeToDB(tw);
            return true;
        }
        /// <summary>
        /// Writes the dependent rows first: the author via writeToDB(user), then the entities under
        /// the tweet id, then the statuses upsert, and finally the retweeted tweet through a
        /// recursive call. Returns true for a new statuses row, and false for an update or the
        /// duplicate error.
        /// </summary>
        private bool writeToDB(Tweet tw)
        {
            bool new_insert = true;
            writeToDB(tw.user);
            // Entities are skipped when null; tw.user is passed on without a check.
            if (tw.entity != null)
                writeToDB(tw.id, tw.entity);
            try
            {
                using(var reader = new SqlCeCommand("select [id] from statuses where id = " + tw.id.ToString(), con).ExecuteReader())
                {
                    SqlCeCommand cmd = null;
                    if (reader.Read())
                    {
                        var sql = @"update statuses set "+
                            @"  id = @id," +
                            @"  created_at = @created_at," +
                            @"  text = @text," +
                            @"  source= @source," +
                            @"  truncated = @truncated," +
                            @"  favorited = @favorited," +
                            @"  in_reply_to_status_id   = @in_reply_to_status_id," +
                            @"  in_reply_to_user_id     = @in_reply_to_user_id," +
                            @"  in_reply_to_screen_name = @in_reply_to_screen_name," +
                            @"  retweeted = @retweeted," +
                            @"  retweet_count = @retweet_count," +
                            @"  user_id = @user_id," +
                            @"  retweeted_status = @retweeted_status" +
                            @" where id = " + tw.id.ToString();
                        cmd = new SqlCeCommand(sql, con);
                        new_insert = false;
                    }
                    else
                    {
                        var sql = "insert into statuses (id, created_at, text, source, truncated, favorited, in_reply_to_status_id, in_reply_to_user_id, in_reply_to_screen_name, retweeted, retweet_count, user_id, retweeted_status) " +
                            "values (@id, @created_at, @text, @source, @truncated, @favorited, @in_reply_to_status_id, @in_reply_to_user_id, @in_reply_to_screen_name, @retweeted, @retweet_count, @user_id, @retweeted_status)";
                        cmd = new SqlCeCommand(sql, con);
                    }
                    // build_sql_parameters stores the author only by id, which is why the users
                    // row was written first above.
                    build_sql_parameters(cmd, tw);
                    cmd.ExecuteNonQuery();
                }

                // Because the recursion runs after the outer row is written, a retweet of a
                // retweet is stored down the whole chain; the inner call's result is not used.
                if (tw.retweeted_status != null)
                    writeToDB(tw.retweeted_status);
            }
            catch (SqlCeException e)
            {
                if (e.NativeError == 25016)//duplicate
                    return false;//もう存在している
                else { throw e; }//SQLに失敗した
            }
            return new_insert;
        }

        #endregion
    }
}
