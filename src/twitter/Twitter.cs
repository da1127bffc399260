using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Net;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
  public class Twitter
  {
    public user auth_user {
      get;
      private set;
    }
    public event Action<user> Authenticated;
    public TimeLine timeline { get; private set; }
    public static readonly Uri home_timeline  =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/statuses/home_timeline.xml");
    public static readonly Uri mentions       =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/statuses/mentions.xml");
    public static readonly Uri direct_messages =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/direct_messages.xml");
    public static readonly Uri direct_messages_new =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/direct_messages/new.xml");
    public static readonly Uri direct_messages_sent =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/direct_messages/sent.xml");
    public static readonly Uri favorite =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/favorites/create/");
    public static readonly Uri friendship_create =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/friendships/create.xml");
    public static readonly Uri friendship_destroy =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/friendships/destroy.xml");
    public static readonly Uri statuses_destroy =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/statuses/destroy/");
    public static readonly Uri update =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/statuses/update.xml");
    public static readonly Uri request_token =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "oauth/request_token");
    public static readonly Uri access_token =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "oauth/access_token");
    public static readonly Uri oauth_token =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "oauth/authorize?oauth_token=");
    public static readonly Uri rate_limit_status =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/account/rate_limit_status.xml");
    public static readonly Uri verify_credentials =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/account/verify_credentials.xml");
    public static readonly Uri friends =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/friends/ids.xml");
    public static readonly Uri retweet =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/statuses/retweet/");
    public static readonly Uri blocks_create =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/blocks/create.xml");
    public static readonly Uri blocks_destroy =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/blocks/destroy.xml");
    public static readonly Uri blocking_ids =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/blocks/blocking/ids.xml");
    public static readonly Uri users_lookup =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/users/lookup.xml");
    public static readonly Uri lists_all =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/lists/all.xml");
    public static readonly Uri lists_statuses =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/lists/statuses.xml");
    public static readonly Uri lists_members =
      new Uri(Properties.Settings.Default.TwitterApiRoot + "1/lists/members.xml");
    public RateLimitStatus rate_limit { get; private set; }

    public Twitter(string path_to_db, int initial_load)
    {
      timeline = new TimeLine(path_to_db, initial_load);
      rate_limit = new RateLimitStatus(0, 100);
      auth_user = null;
      
      var task_ctx = TaskScheduler.FromCurrentSynchronizationContext();
      Authenticated += (user usr) => auth_user = usr;
      Authenticated += (user usr) => {
        Task.Factory.StartNew(() => {
          LoadFollowers(usr);
        })
        .ContinueWith((Task _) => {
          return timeline.LoadTweets(200, usr.id);
        })
        .ContinueWith((Task<List<Tweet>> xs) => {
          bool lockTaken = false;
          try {
            Monitor.Enter(timeline.tweets, ref lockTaken);

            xs.Result.app(tw => {
              if (timeline.tweets.find_if(t => t.impl.id == tw.id) == null) {
                timeline.tweets.Add(new TweetView(tw));
              }
            });
            timeline.tweets.OrderBy(t => t.created_at);
          }
          finally {
            if (lockTaken) Monitor.Exit(timeline.tweets);
          }
        },
        task_ctx)
        .ContinueWith((Task _) => {
          return timeline.LoadHomeTimeline(initial_load, usr.id);
        })
        .ContinueWith((Task<List<TweetView>> xs) => {
          bool lockTaken = false;
          try {
            Monitor.Enter(timeline.tweets, ref lockTaken);

            xs.Result.app(t => {
              if (timeline.tweets.find_if(tw => tw.impl.id == t.impl.id) == null) {
                timeline.tweets.Add(t);
              }
            });
            timeline.tweets.OrderBy(t => t.created_at);
          }
          finally {
            if (lockTaken) Monitor.Exit(timeline.tweets);
          }
        },
        task_ctx)
        .ContinueWith((Task _) => {
          return timeline.LoadBlockUsers(usr.id);
        })
        .ContinueWith((Task<List<user>> us) => {
          bool lockTaken = false;
          try {
            Monitor.Enter(timeline.block_users, ref lockTaken);

            us.Result.app(u => {
              if (!timeline.block_users.Contains(u)) {
                timeline.block_users.Add(u);
              }
            });
            timeline.block_users.OrderBy(u => u.created_at);            
          }
          finally {
            if (lockTaken) Monitor.Exit(timeline.block_users);
          }
        },
        task_ctx)
        .ContinueWith((Task _) => {
          return timeline.LoadDirectMessages(initial_load);
        })
        .ContinueWith((Task<List<DirectMessage>> ds) => {
          bool lockTaken = false;
          try {
            Monitor.Enter(timeline.direct_messages, ref lockTaken);

            ds.Result.app(d => {
              if (!timeline.direct_messages.Contains(d)) {
                timeline.Add(d);
              }
            });
            timeline.direct_messages.OrderBy(u => u.created_at);
          }
          finally {
            if (lockTaken) Monitor.Exit(timeline.direct_messages);
          }
        },
        task_ctx)
        .ContinueWith((Task _) => timeline.LoadLists())
        .ContinueWith((Task<List<Lists>> ls) => {
          bool lockTaken = false;
          try {
            Monitor.Enter(timeline.list_timelines, ref lockTaken);
            
            ls.Result.app(li => {
              if (timeline.list_timelines.find_if(x => x.Item1.id == li.id) == null) {
                timeline.list_timelines.Add(Tuple.Create(li, new ObservableCollection<TweetView>()));
              }
            });
            return ls.Result;
          }
          finally {
            if (lockTaken) Monitor.Exit(timeline.list_timelines);
          }
        },
        task_ctx)
        .ContinueWith((Task<List<Lists>> ls) => {
            return timeline.LoadListsTimelines(ls.Result, initial_load);
        })
        .ContinueWith((Task<List<Tuple<Lists, List<Tweet>>>> ms) => {
          ms.Result.app(m => {
            bool lockTaken = false;
            try {
              Monitor.Enter(timeline.list_timelines, ref lockTaken);
              var l = timeline.list_timelines.find_if(x => x.Item1.id == m.Item1.id);
              if (l != null) {
                m.Item2.app(t => {
                  var view = new TweetView(t);
                  if (l.Item2.find_if(v => v.id == view.id) == null) {
                    l.Item2.Add(view);
                  }
                });
              }
            }
            finally {
              if (lockTaken) Monitor.Exit(timeline.list_timelines);
            }  
          });
        },
        task_ctx);
      };

      SynchronizationContext ctx = SynchronizationContext.Current;  
      crawl_home_timeline_timer = 
        new Timer(_ => {
          if (auth_user != null) {
            LoadHomeTimeLine(null).Select(x => new Tweet(x)).app(t => ctx.Post((state) => timeline.Add(auth_user, state as Tweet), t));
            ctx.Post(s => UpdateRateLimitStatus(true), null);
          }
        }, null, TimeSpan.FromSeconds(20), crawl_home_timeline_interval);
      crawl_mentions_timer
        = new Timer(_ => { 
          if (auth_user != null) {
            foreach(var x in LoadMentions(null)) {
              ctx.Post((state) => timeline.Add(new Tweet(state as XmlNode)), x);
            }
          }
        }, null, TimeSpan.FromSeconds(10), crawl_mentions_interval);
      crawl_direct_messages_timer =
        new Timer(_ => {
          if (auth_user != null) {
            foreach(var x in LoadDirectMessages(null)) {
              ctx.Post((state) => timeline.Add(DirectMessage.fromXml(state as XmlNode)), x);
            }
          }
        }, null, TimeSpan.FromSeconds(60), crawl_direct_messages_interval);
      crawl_direct_messages_sent_timer =
        new Timer(_ => {
          if (auth_user != null) {
            foreach(var x in LoadDirectMessagesSent(null)) {
              ctx.Post((state) => timeline.Add(DirectMessage.fromXml(state as XmlNode)), x);
            }
          }
        }, null, TimeSpan.FromSeconds(60), crawl_direct_messages_sent_interval);
      crawl_lists_timeline_timer =
        new Timer(_ => {
          if (auth_user != null) {
            // A copy taken under the lock the UI thread adds lists under, so an add during the
            // crawl does not break its enumeration.
            Tuple<Lists, ObservableCollection<TweetView>>[] tls;
            lock (timeline.list_timelines) tls = timeline.list_timelines.ToArray();
            foreach(var tl in tls) {
              foreach(var x in LoadListsTimeLine(tl.Item1.id)) {
                ctx.Post((state) => timeline.Add(tl.Item1, new Tweet(state as XmlNode)), x);
              }
            }
          }
        }, null, TimeSpan.FromSeconds(10), crawl_home_timeline_interval);

      var s = Properties.Settings.Default;
      if(s.AccessToken != null && s.AccessTokenSecret != null) {
        var usr = VerifyCredentials();
        if(usr != null) {
          Authenticated(usr);
        }
      }

    }
    
    private void LoadFollowers(user authed_usr) {
      var x = Friends(authed_usr.id).Select(id => Tuple.Create(id, timeline.findUser(id)));
      x.GroupBy(usr => usr.Item2 != null)
      .app(g => {
        if(g.Key) { //exists in TL
          foreach(var s in g) {
            timeline.AddFollowers(authed_usr.id, s.Item2);
          }
        }
        else { //look-up
          foreach(var usrn in UsersLookup(g.Select(u => u.Item1))) {
            var generated = new user(usrn);
            timeline.Add(generated);
            timeline.AddFollowers(authed_usr.id, generated);
          }
        }
      });
    }

    private XmlDocument HomeTimeLine(int? count, long? since_id, long? max_id, bool? include_entities, bool? include_rts) {
      if (count != null && (count < 0 || 200 < count)) 
        throw new ArgumentOutOfRangeException("count", "require (0 <= count <= 200)");
      var p = new Signature(new SortedDictionary<string,string>());
      if(count        != null) p.AddParameter("count"       , count       .ToString());
      if(since_id     != null) p.AddParameter("since_id"    , since_id    .ToString());
      if(max_id       != null) p.AddParameter("max_id"      , max_id      .ToString());
      if(include_entities != null) p.AddParameter("include_entities"  , include_entities.Value ? "1" : "0");
      if(include_rts      != null) p.AddParameter("include_rts"       , include_rts     .Value ? "1" : "0");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, home_timeline);
      var nvc = new NameValueCollection();
      if(count        != null) nvc.Add("count"        , count       .ToString());
      if(since_id     != null) nvc.Add("since_id"     , since_id    .ToString());
      if(max_id       != null) nvc.Add("max_id"       , max_id      .ToString());
      if(include_entities != null) nvc.Add("include_entities"   , include_entities.Value ? "1" : "0");
      if(include_rts      != null) nvc.Add("include_rts"        , include_rts      .Value ? "1" : "0" );
      cli.QueryString = nvc;
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(home_timeline)));
        return tlx;
      }
      catch(System.Net.WebException e) {
#if DEBUG
        Console.WriteLine(e.Message);
#endif
        if (e.Status == WebExceptionStatus.ProtocolError) {
          var response = (HttpWebResponse)e.Response;
          if (response.StatusCode == HttpStatusCode.Forbidden
           || response.StatusCode == HttpStatusCode.BadRequest) {
            // refuse request because of ratelimit
            return null;
          }
        }
        throw e;
      }
    }
    private XmlDocument ListsTimeLine(
      long? list_id, string slug, long? owner_id, string owner_screen_name,
      long? since_id, long? max_id, int? per_page,
      bool? include_entities, bool? include_rts) {

      Func<string, bool> none = string.IsNullOrEmpty;

      if (list_id == null && (none(slug) || (owner_id == null && none(owner_screen_name))))
        throw new ArgumentOutOfRangeException("list_id or (slug and (owner_id or owner_screen_name))");
      var p = new Signature(new SortedDictionary<string,string>());
      if (list_id    .HasValue        ) p.AddParameter("list_id"    , list_id.ToString());
      if (!none(slug)                 ) p.AddParameter("slug", slug);
      if (owner_id   .HasValue        ) p.AddParameter("owner_id"     , owner_id.ToString());
      if (!none(owner_screen_name)    ) p.AddParameter("owner_screen_name", owner_screen_name);
      if (since_id   .HasValue        ) p.AddParameter("since_id"   , since_id.ToString());
      if (max_id     .HasValue        ) p.AddParameter("max_id"     , max_id.ToString());
      if (include_entities.HasValue   ) p.AddParameter("include_entities"  , include_entities.Value ? "1" : "0");
      if (include_rts     .HasValue   ) p.AddParameter("include_rts"       , include_rts     .Value ? "1" : "0");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, lists_statuses);
      var nvc = new NameValueCollection();
      if (list_id    .HasValue        ) nvc.Add("list_id"    , list_id.ToString());
      if (!none(slug)                 ) nvc.Add("slug", slug);
      if (owner_id   .HasValue        ) nvc.Add("owner_id", owner_id.ToString());
      if (!none(owner_screen_name)    ) nvc.Add("owner_screen_name", owner_screen_name);
      if (since_id   .HasValue        ) nvc.Add("since_id"   , since_id.ToString());
      if (max_id     .HasValue        ) nvc.Add("max_id"     , max_id.ToString());
      if (include_entities.HasValue   ) nvc.Add("include_entities"  , include_entities.Value ? "1" : "0");
      if (include_rts     .HasValue   ) nvc.Add("include_rts"       , include_rts     .Value ? "1" : "0");
      cli.QueryString = nvc;
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(lists_statuses)));
        return tlx;
      }
      catch(System.Net.WebException e) {
        if (e.Status == WebExceptionStatus.ProtocolError) {
          var response = (HttpWebResponse)e.Response;
          if (response.StatusCode == HttpStatusCode.Forbidden) {
            // refuse request because of ratelimit
            return null;
          }
        }
        throw e;
      }
    }

    private XmlDocument DirectMessages(int? count, long? since_id, long? max_id, bool? include_entities, bool? skip_status) {
      if (count != null && (count < 0 || 200 < count))
        throw new ArgumentOutOfRangeException("count", "require (0 <= count <= 200)");
      var p = new Signature(new SortedDictionary<string,string>());
      if(count        != null) p.AddParameter("count"       , count       .ToString());
      if(since_id     != null) p.AddParameter("since_id"    , since_id    .ToString());
      if(max_id       != null) p.AddParameter("max_id"      , max_id      .ToString());
      if(include_entities != null) p.AddParameter("include_entities"  , include_entities.Value ? "1" : "0");
      if(skip_status      != null) p.AddParameter("skip_status"       , skip_status     .Value ? "1" : "0");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, direct_messages);
      var nvc = new NameValueCollection();
      if(count        != null) nvc.Add("count"        , count       .ToString());
      if(since_id     != null) nvc.Add("since_id"     , since_id    .ToString());
      if(max_id       != null) nvc.Add("max_id"       , max_id      .ToString());
      if(include_entities != null) nvc.Add("include_entities"   , include_entities.Value ? "1" : "0");
      if(skip_status      != null) nvc.Add("skip_status"        , skip_status      .Value ? "1" : "0");
      cli.QueryString = nvc;
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(direct_messages)));
        return tlx;
      }
      catch(System.Net.WebException e) {
#if DEBUG
        Console.WriteLine(e.Message);
#endif
        if (e.Status == WebExceptionStatus.ProtocolError) {
          var response = (HttpWebResponse)e.Response;
          if (response.StatusCode == HttpStatusCode.Forbidden) {
            // refuse request because of ratelimit
            return null;
          }
        }
        throw e;
      }
    }

    private XmlDocument DirectMessagesSent(int? count, long? since_id, long? max_id, bool? include_entities) {
      if (count != null && (count < 0 || 200 < count))
        throw new ArgumentOutOfRangeException("count", "require (0 <= count <= 200)");
      var p = new Signature(new SortedDictionary<string,string>());
      if(count        != null) p.AddParameter("count"       , count       .ToString());
      if(since_id     != null) p.AddParameter("since_id"    , since_id    .ToString());
      if(max_id       != null) p.AddParameter("max_id"      , max_id      .ToString());
      if(include_entities != null) p.AddParameter("include_entities"  , include_entities.Value ? "1" : "0");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, direct_messages_sent);
      var nvc = new NameValueCollection();
      if(count        != null) nvc.Add("count"        , count       .ToString());
      if(since_id     != null) nvc.Add("since_id"     , since_id    .ToString());
      if(max_id       != null) nvc.Add("max_id"       , max_id      .ToString());
      if(include_entities != null) nvc.Add("include_entities"   , include_entities.Value ? "1" : "0");
      cli.QueryString = nvc;
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(direct_messages_sent)));
        return tlx;
      }
      catch(System.Net.WebException e) {
#if DEBUG
        Console.WriteLine(e.Message);
#endif
        if (e.Status == WebExceptionStatus.ProtocolError) {
          var response = (HttpWebResponse)e.Response;
          if (response.StatusCode == HttpStatusCode.Forbidden) {
            // refuse request because of ratelimit
            return null;
          }
        }
        throw e;
      }
    }

    private XmlDocument BlockingUsers(int? page, int? per_page, bool? include_entities, bool skip_status, long cursor) {
      if (5000 <= per_page)
        throw new ArgumentOutOfRangeException("per_page", "returns blocking IDs no more than 5000 at a time");
      var p = new Signature(new SortedDictionary<string,string>());
      if(page              != null) p.AddParameter("page"             , page        .ToString());
      if(per_page          != null) p.AddParameter("per_page"         , per_page    .ToString());
      if(skip_status              ) p.AddParameter("skip_status"      , "1");
      if(include_entities  != null) p.AddParameter("include_entities" , include_entities.Value ? "1" : "0");
      p.AddParameter("cursor", cursor.ToString());
      var nvc = new NameValueCollection();
      if(page              != null) nvc.Add("page"             , page        .ToString());
      if(per_page          != null) nvc.Add("per_page"         , per_page    .ToString());
      if(skip_status              ) nvc.Add("skip_status"      , "1");
      if(include_entities  != null) nvc.Add("include_entities" , include_entities.Value ? "1" : "0");
      nvc.Add("cursor", cursor.ToString());
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, blocking_ids);
      cli.QueryString = nvc;
      var tlx = new XmlDocument();
      tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(blocking_ids)));
      return tlx;
    }

    private XmlNode UsersLookup(long? user_id, string screen_name) {
      var p = new Signature(new SortedDictionary<string,string>());
      if(user_id          != null) p.AddParameter("user_id"    , user_id.Value.ToString());
      if(screen_name      != null) p.AddParameter("screen_name", screen_name);
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, users_lookup);
      var nvc = new NameValueCollection();
      if(user_id          != null) nvc.Add("user_id"    , user_id.Value.ToString());
      if(screen_name      != null) nvc.Add("screen_name", screen_name);
      var tlx = new XmlDocument();
      tlx.LoadXml(Encoding.UTF8.GetString(
        cli.UploadValues(users_lookup, nvc)));
      return tlx["users"].FirstChild;
    }

    private IEnumerable<XmlNode> UsersLookup(IEnumerable<long> user_ids) {
      return user_ids.Chop(100).Aggregate(
        (IEnumerable<XmlNode>)null,
        (acc, ids) => acc == null ?
              UsersLookupImpl(ids, null) : acc.Concat(UsersLookupImpl(ids, null)));
    }

    private IEnumerable<XmlNode> UsersLookupImpl(IEnumerable<long> user_ids, IEnumerable<string> screen_names) {
      if ((user_ids == null || (100 < user_ids.Count())) && (screen_names == null || (100 < screen_names.Count())))
        throw new ArgumentOutOfRangeException("user_ids, screen_names", "require users in [0,100]");
      var p = new Signature(new SortedDictionary<string,string>());
      if(user_ids         != null && 0 < user_ids.Count())
        p.AddParameter("user_id"    , string.Join(",", user_ids));
      if(screen_names     != null && 0 < screen_names.Count())
        p.AddParameter("screen_name", string.Join(",", screen_names));
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, users_lookup);
      var nvc = new NameValueCollection();
      if(user_ids         != null && 0 < user_ids.Count())
        nvc.Add("user_id"    , string.Join(",", user_ids));
      if(screen_names     != null && 0 < screen_names.Count())
        nvc.Add("screen_name", string.Join(",", screen_names));
      var tlx = new XmlDocument();
      tlx.LoadXml(Encoding.UTF8.GetString(
        cli.UploadValues(users_lookup, nvc)));
      foreach(XmlNode x in tlx.DocumentElement) {
        yield return x;
      }
    }

    public user VerifyCredentials() {
      var p = new Signature(new SortedDictionary<string,string>());
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, verify_credentials);
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(
          cli.DownloadData(verify_credentials)));
        return new user(tlx["user"]);
      }
      catch(System.Net.WebException e) {
        if (e.Status == WebExceptionStatus.ProtocolError) {
          var response = (HttpWebResponse)e.Response;
          if (response.StatusCode == HttpStatusCode.Unauthorized ||
              response.StatusCode == HttpStatusCode.BadRequest)
            return null;
          else
            throw e;
        }
        else throw e;
      }
    }

    private IEnumerable<XmlNode> ListMembers(
        long? list_id, string slug, string owner_screen_name, long? owner_id,
        long? cursor_id, bool? include_entities, bool? skip_status) {
      Func<string, bool> none = s => string.IsNullOrEmpty(s);
      if (list_id == null && (none(slug) || (none(owner_screen_name) && !owner_id.HasValue)))
        throw new ArgumentException("list_id || (slug, owner_screen_name, owner_id)");
      var p = new Signature(new SortedDictionary<string,string>());
      if (list_id            != null             ) p.AddParameter("list_id"    , list_id.Value.ToString());
      if (!none(slug)                            ) p.AddParameter("slug", slug);
      if (!none(owner_screen_name)               ) p.AddParameter("owner_screen_name", owner_screen_name);
      if (owner_id           != null             ) p.AddParameter("owner_id"   , owner_id.Value.ToString());
      if (cursor_id          != null             ) p.AddParameter("cursor_id"  , cursor_id.Value.ToString());
      if (include_entities   != null             ) p.AddParameter("include_entities"  , include_entities.Value ? "1" : "0");
      if (skip_status        != null             ) p.AddParameter("skip_status"       , skip_status.Value ? "1" : "0");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, lists_members);
      var nvc = new NameValueCollection();
      if (list_id            != null             ) nvc.Add("list_id"   , list_id.Value.ToString());
      if (!none(slug)                            ) nvc.Add("slug", slug);
      if (!none(owner_screen_name)               ) nvc.Add("owner_screen_name", owner_screen_name);
      if (owner_id          != null             ) nvc.Add("owner_id"  , owner_id.Value.ToString());
      if (cursor_id         != null             ) nvc.Add("cursor_id" , cursor_id.Value.ToString());
      if (include_entities  != null             ) nvc.Add("include_entities"  , include_entities.Value ? "1" : "0");
      if (skip_status       != null             ) nvc.Add("skip_status"       , skip_status.Value ? "1" : "0");
      cli.QueryString = nvc;
      var tlx = new XmlDocument();
      tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(lists_members)));
      foreach(XmlNode usr in tlx["users"].ChildNodes)
        yield return usr;
    }

    public IEnumerable<long> Friends(long user_id) {
      long cursor = -1L;
      long next_cursor;
      do {
        var tlx = FriendsIDs(null, null, cursor, null);
        if (tlx == null) yield break;
        next_cursor = long.Parse(tlx["id_list"]["next_cursor"].FirstChild.Value);
        foreach(XmlNode n in tlx["id_list"]["ids"]) {
           yield return long.Parse(n.FirstChild.Value);
        }
        cursor = next_cursor;
      } while (0 < next_cursor);
    }

    private XmlDocument FriendsIDs(long? user_id, string screen_name,
      long? cursor, bool? stringify_ids) {
      var p = new Signature(new SortedDictionary<string,string>());
      if (user_id.HasValue) p.AddParameter("user_id", user_id.Value.ToString());
      if (!string.IsNullOrEmpty(screen_name)) p.AddParameter("screen_name", screen_name);
      if (cursor.HasValue) p.AddParameter("cursor", cursor.Value.ToString());
      if (stringify_ids.HasValue) p.AddParameter("stringify_ids", stringify_ids.Value ? "1" : "0");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, friends);
      var nvc = new NameValueCollection();
      if (user_id.HasValue) nvc.Add("user_id", user_id.Value.ToString());
      if (!string.IsNullOrEmpty(screen_name)) nvc.Add("screen_name", screen_name);
      if (cursor.HasValue) nvc.Add("cursor", cursor.Value.ToString());
      if (stringify_ids.HasValue) nvc.Add("stringify_ids", stringify_ids.Value ? "1" : "0");
      cli.QueryString = nvc;
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(friends)));
        return tlx;
      }
      catch(System.Net.WebException e) {
        if (e.Status == WebExceptionStatus.ProtocolError) {
          var response = (HttpWebResponse)e.Response;
          if (response.StatusCode == HttpStatusCode.Unauthorized ||
              response.StatusCode == HttpStatusCode.BadRequest)
            return null;
          else
            throw e;
        }
        else throw e;
      }
    }

    private void UpdateRateLimitStatus(bool user_limit)
    {
      var p = new Signature(new SortedDictionary<string,string>());
      var cli = new WebClient();
      if (user_limit)
        cli.Headers["Authorization"] = p.GetAuthString(
            Signature.AccessMethod.GET, rate_limit_status);
      cli.DownloadDataCompleted += (_, ev) => {
        if (ev.Cancelled) return;
        if ( ev.Error == null ) {
            var tlx = new XmlDocument();
            tlx.LoadXml(Encoding.UTF8.GetString(ev.Result));
            var rate_limit = RateLimitStatus.fromXml(tlx);
            if(rate_limit != null) {
              this.rate_limit.remaining_hits = rate_limit.remaining_hits;
              this.rate_limit.hourly_limit   = rate_limit.hourly_limit;
            }
        }
      };
      cli.DownloadDataAsync(rate_limit_status);
    }

    public void LoadHomeTimeLineOnce(int? count, long? since_id, long? max_id, bool? include_entities, bool? include_rts) {
      var tlx = HomeTimeLine(count, since_id, max_id, include_entities, include_rts);
      // A request refused for the rate limit loads nothing.
      if (tlx == null) return;
      foreach(XmlNode n in tlx.DocumentElement) {
        timeline.Add(new Tweet(n));
      }
    }
    public long LoadBlockingUsersOnce(int? page, int? per_page, long? cursor) {
      var tlx = BlockingUsers(page, per_page, true, true, cursor.HasValue ? cursor.Value : -1);
      foreach(XmlNode n in tlx.DocumentElement["ids"]) {
        long id = long.Parse(n.FirstChild.Value);
        var usr = timeline.findUser(id);
        if (usr != null) {
          timeline.AddBlockUser(usr);
        }
        else {
          var nu = UsersLookup(id, null);
          timeline.AddBlockUser(new user(nu));
        }
      }
      return long.Parse(tlx.DocumentElement["next_cursor"].FirstChild.Value);
    }

    public void LoadBlockingUsers() {
      long cursor = -1;
      do {
        cursor = LoadBlockingUsersOnce(null, null, cursor);
      } while (0 < cursor);
    }

    private IEnumerable<XmlNode> LoadHomeTimeLine(int? count) {
      return LoadTimeline((long? max_id) => HomeTimeLine(count, timeline.max_id, max_id, true, true));
    }
    private IEnumerable<XmlNode> LoadListsTimeLine(long list_id) {
      long? since_id = timeline.max_list_status_id(list_id);
      return LoadTimeline((long? max_id) => ListsTimeLine(list_id, null, null, null, since_id, max_id, null, true, true));
    }
    private IEnumerable<XmlNode> LoadDirectMessages(int? count) {
      if (200 < count) throw new ArgumentException("count", "count <= 200");
      return LoadTimeline((long? max_id) => DirectMessages(count, timeline.max_dm_id, max_id, true, null));
    }
    private IEnumerable<XmlNode> LoadDirectMessagesSent(int? count) {
      if (200 < count) throw new ArgumentException("count", "count <= 200");
      return LoadTimeline((long? max_id) => DirectMessagesSent(count, timeline.max_dm_sent_id(auth_user.id), max_id, true));
    }

    private IEnumerable<XmlNode> LoadTimeline(Func<long?, XmlDocument> req) {
      long? max_id = null;
      int cnt = 0;
      do {
        XmlDocument tlx;
        // A failed request (no connection, a server error) ends this crawl, and the timer tries
        // again at its next tick; escaping the timer's callback, it would end the process.
        try { tlx = req(max_id); }
        catch (WebException) { yield break; }
        if (tlx == null) yield break;
        cnt = 0;
        foreach(XmlNode n in tlx.DocumentElement) {
          yield return n;
          ++cnt;
          max_id = long.Parse(n["id"].FirstChild.Value);
        }
        max_id = max_id == null ? (long?)null : max_id - 1;
      } while (0 < cnt);
    }
    public void UpdateHomeTimeLine() {
      crawl_home_timeline_timer.Change(TimeSpan.FromSeconds(0), crawl_home_timeline_interval);
    }
    public void UpdateMention() {
      crawl_mentions_timer.Change(TimeSpan.FromSeconds(0), crawl_mentions_interval);
    }
    private XmlDocument Mentions(int? count, long? since_id, long? max_id, bool? include_entities, bool? include_rts, bool? contributor_details) {
      if (count != null && (count < 0 || 200 < count)) throw new ArgumentOutOfRangeException("count", "require (0 <= count <= 200)");
      var p = new Signature(new SortedDictionary<string,string>());
      if(count        != null) p.AddParameter("count"       , count       .ToString());
      if(since_id     != null) p.AddParameter("since_id"    , since_id    .ToString());
      if(max_id       != null) p.AddParameter("max_id"      , max_id      .ToString());
      if(include_entities != null) p.AddParameter("include_entities"  , include_entities.Value ? "1" : "0");
      if(include_rts      != null) p.AddParameter("include_rts"       , include_rts     .Value ? "1" : "0");
      if(contributor_details != null) p.AddParameter("contributor_details" , contributor_details.Value ? "true" : "false");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, mentions);
      var nvc = new NameValueCollection();
      if(count        != null) nvc.Add("count"        , count       .ToString());
      if(since_id     != null) nvc.Add("since_id"     , since_id    .ToString());
      if(max_id       != null) nvc.Add("max_id"       , max_id      .ToString());
      if(include_entities != null) nvc.Add("include_entities"   , include_entities.Value ? "1" : "0");
      if(include_rts      != null) nvc.Add("include_rts"        , include_rts     .Value ? "1" : "0");
      if(contributor_details!= null) nvc.Add("contributor_details" , contributor_details.Value ? "true" : "false");
      cli.QueryString = nvc;
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(mentions)));
        return tlx;
      }
      catch(System.Net.WebException e) {
        if (e.Status == WebExceptionStatus.ProtocolError) {
          var response = (HttpWebResponse)e.Response;
          if (response.StatusCode == HttpStatusCode.Forbidden) {
            // refuse request because of ratelimit
            return null;
          }
        }
        throw e;
      }
    }

    public void UpdateSubscribedList(long? user_id, string screen_name) {
      SynchronizationContext ctx = SynchronizationContext.Current;  
      Task.Factory.StartNew(() => {
        if (auth_user != null) {
          foreach(var x in ListsAll(user_id, screen_name)) {
            ctx.Post((state) => {
              if (user_id.HasValue)
                timeline.Add((long) user_id, Lists.fromXml(state as XmlNode));
              else
                timeline.Add(Lists.fromXml(state as XmlNode));
            }, x);
          };
        }
      });
    }


    private IEnumerable<XmlNode> ListsAll(long? user_id, string screen_name) {
      var p = new Signature(new SortedDictionary<string,string>());
      if (user_id.HasValue) p.AddParameter("user_id", user_id.ToString());
      if (!string.IsNullOrEmpty(screen_name)) p.AddParameter("screen_name", screen_name);
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.GET, lists_all);
      var nvc = new NameValueCollection();
      if (user_id.HasValue) nvc.Add("user_id", user_id.ToString());
      if (!string.IsNullOrEmpty(screen_name)) nvc.Add("screen_name", screen_name);
      cli.QueryString = nvc;
      var tlx = new XmlDocument();
      try {
        tlx.LoadXml(Encoding.UTF8.GetString(cli.DownloadData(lists_all)));
        return tlx.DocumentElement.Cast<XmlNode>();
      }
      catch(System.Net.WebException e) {
        if (e.Status == WebExceptionStatus.ProtocolError) {
          var response = (HttpWebResponse)e.Response;
          if (response.StatusCode == HttpStatusCode.Forbidden) {
            // refuse request because of ratelimit: no lists
            return Enumerable.Empty<XmlNode>();
          }
        }
        throw e;
      }
    }

    private IEnumerable<XmlNode> LoadMentions(int? count) {
      var since_id = timeline.max_mention_id(auth_user.id);
      return LoadTimeline((long? max_id) => Mentions(count, since_id, max_id, true, true, null));
    }

    public void StatusesDestroy(long tweet_id)
    {
      var endpoint = new Uri(statuses_destroy, tweet_id.ToString() + ".xml");
      var p = new Signature(new SortedDictionary<string,string>());
      p.AddParameter("id", tweet_id.ToString());

      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, endpoint);
      var nvc = new NameValueCollection();
      nvc.Add("id", tweet_id.ToString());
      cli.UploadValuesCompleted += (_, ev) => {
        if (ev.Error != null) return;
        if (ev.Cancelled)     return;
        timeline.deleteTweet(tweet_id);
      };
      cli.UploadValuesAsync(endpoint, nvc);
    }

    private bool follow_user(long? user_id, string screen_name, bool follow)
    {
      if(user_id == null && screen_name == null)
        throw new ArgumentOutOfRangeException("user_id * screen_name", "either user_id or screen_name is required");
      Signature p = new Signature(new SortedDictionary<string,string>());
      if(user_id     != null) p.AddParameter("user_id", user_id.ToString());
      if(screen_name != null) p.AddParameter("screen_name", screen_name);
      p.AddParameter("follow", follow ? "1" : "0");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, friendship_create);
      var nvc = new NameValueCollection();
      if(user_id     != null) nvc.Add("user_id", user_id.ToString());
      if(screen_name != null) nvc.Add("screen_name", screen_name);
      nvc.Add("follow", follow ? "1" : "0");
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(cli.UploadValues(friendship_create, nvc)));
        tlx.bind(xml =>
          xml["user"].bind(node =>
            new user(node).bind(user => {
              timeline.Add(user);
              return (Unit)null;
          })));
        return true;
      }
      catch(System.Net.WebException e) {
        var response = (HttpWebResponse)e.Response;
        if (response != null && (response.StatusCode == HttpStatusCode.Forbidden || response.StatusCode == HttpStatusCode.OK))
          return true;
        throw e;
      }
    }
    public bool Follow(long user_id, string screen_name, bool notify)
    { return follow_user(user_id, screen_name, notify); }
    public bool Follow(long user_id, bool notify)
    { return Follow(user_id, null, notify); }
    public bool Follow(string screen_name, bool notify)
    { return follow_user(null, screen_name, notify); }

    public void Unfollow(long user_id, string screen_name)
    {
      Signature p = new Signature(new SortedDictionary<string,string>());
      p.AddParameter("user_id", user_id.ToString());
      p.AddParameter("screen_name", screen_name);
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, friendship_destroy);
      var nvc = new NameValueCollection();
      nvc.Add("user_id", user_id.ToString());
      nvc.Add("screen_name", screen_name);
      cli.UploadValues(friendship_destroy, nvc);
    }
    public bool Block(long? user_id, string screen_name)
    {
      if(user_id == null && screen_name == null)
        throw new ArgumentOutOfRangeException("user_id * screen_name", "either user_id or screen_name is required");
      Signature p = new Signature(new SortedDictionary<string,string>());
      if(user_id     != null) p.AddParameter("user_id", user_id.ToString());
      if(screen_name != null) p.AddParameter("screen_name", screen_name);
      p.AddParameter("skip_status", "1");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, blocks_create);
      var nvc = new NameValueCollection();
      if(user_id     != null) nvc.Add("user_id", user_id.ToString());
      if(screen_name != null) nvc.Add("screen_name", screen_name);
      nvc.Add("skip_status", "1");
      try {
        cli.UploadValues(blocks_create, nvc);
        return true;
      }
      catch(System.Net.WebException e) { throw e; }
    }
    public void UnBlock(long? user_id, string screen_name, bool? include_entities, bool? skip_status)
    {
      if(user_id == null && string.IsNullOrEmpty(screen_name))
        throw new ArgumentOutOfRangeException("user_id * screen_name", "either user_id or screen_name is required");
      Signature p = new Signature(new SortedDictionary<string,string>());
      if(user_id         != null) p.AddParameter("user_id"         , user_id.ToString());
      if(!string.IsNullOrEmpty(screen_name)) p.AddParameter("screen_name", screen_name);
      if(include_entities != null) p.AddParameter("include_entities" , include_entities.Value ? "1" : "0");
      if(skip_status != null)      p.AddParameter("skip_status"      , skip_status.Value ? "1" : "0");
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, blocks_destroy);
      var nvc = new NameValueCollection();
      if(user_id         != null) nvc.Add("user_id", user_id.ToString());
      if(!string.IsNullOrEmpty(screen_name)) nvc.Add("screen_name", screen_name);
      if(include_entities != null) nvc.Add("include_entities" , include_entities.Value ? "1" : "0");
      if(skip_status      != null) nvc.Add("skip_status"      , skip_status.Value ? "1" : "0");
      try {
        cli.UploadValuesAsync(blocks_destroy, nvc);
      }
      catch(System.Net.WebException e) { throw e; }
    }
  
    public bool Favorite(long id)
    {
      Uri endpoint = new Uri(favorite, id.ToString() + ".xml");
      Signature p = new Signature(new SortedDictionary<string,string>());
      p.AddParameter("id", id.ToString());
      
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, endpoint);
      
      var nvc = new NameValueCollection();
      nvc.Add("id", id.ToString());
      try {
        Encoding.UTF8.GetString(cli.UploadValues(endpoint, nvc));
        timeline.favorite(id, true);
      }
      catch(WebException e) {
        if (e.Status == WebExceptionStatus.ProtocolError) {
          // refused: the rate limit (403) or another error answer, such as 404 for a deleted status
          return false;
        }
        else throw e;
      }
      return true;
    }
    public void PostDirectMessage(long? user_id, string screen_name, string text) {
      SynchronizationContext ctx = SynchronizationContext.Current;
      Task.Factory.StartNew(() => {
        var dm = NewDirectMessage(user_id, screen_name, text);
        if (dm != null) ctx.Post((state) => timeline.Add(state as DirectMessage), dm);
      });
    }

    private DirectMessage NewDirectMessage(long? user_id, string screen_name, string text) {
      if(user_id == null && screen_name == null)
        throw new ArgumentNullException("user_id or screen_name");
      if(text == null) throw new ArgumentNullException("text");
      Signature p = new Signature(new SortedDictionary<string,string>());
      if(user_id     != null) p.AddParameter("user_id", user_id.ToString());
      if(screen_name != null) p.AddParameter("screen_name", screen_name);
      p.AddParameter("text", text);
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, direct_messages_new);
      var nvc = new NameValueCollection();
      if(user_id     != null) nvc.Add("user_id", user_id.ToString());
      if(screen_name != null) nvc.Add("screen_name", screen_name);
      nvc.Add("text", text);
      try {
        var tlx = new XmlDocument();
        tlx.LoadXml(Encoding.UTF8.GetString(cli.UploadValues(direct_messages_new, nvc)));
        return DirectMessage.fromXml(tlx["direct_message"]);
      }
      catch(WebException e) {
        if (e.Status == WebExceptionStatus.ProtocolError) {
          if (((HttpWebResponse)e.Response).StatusCode == HttpStatusCode.Forbidden){
            // refuse request because of ratelimit
            return null;
          }
        }
        else throw e;
      }
      return null;
    }
    public void Update(string text, long? in_reply_to)
    {
      var p = new Signature(new SortedDictionary<string,string>());
      p.AddParameter("status", text);
      if(in_reply_to != null)
        p.AddParameter("in_reply_to_status_id", in_reply_to.ToString());
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, update);
      var nvc = new NameValueCollection();
      nvc.Add("status", text);
      if(in_reply_to != null)
        nvc.Add("in_reply_to_status_id", in_reply_to.ToString());
      cli.UploadValuesAsync(update, nvc);
    }
    public void Retweet(long status_id)
    {
      Uri endpoint = new Uri(retweet, status_id.ToString() + ".xml");
      Signature p = new Signature(new SortedDictionary<string,string>());
      p.AddParameter("id", status_id.ToString());
      var cli = new WebClient();
      cli.Headers["Authorization"] = p.GetAuthString(Signature.AccessMethod.POST, endpoint);
      var nvc = new NameValueCollection();
      nvc.Add("id", status_id.ToString());
      cli.UploadValuesAsync(endpoint, nvc);
    }

    public AccessToken OAuth()
    {
      var s = Properties.Settings.Default;
      lock(s) {
        string oldTok = s.AccessToken;
        string oldTsc = s.AccessTokenSecret;
        lock(s) {
          s.AccessToken = "";
          s.AccessTokenSecret = "";
          s.Save();
          var oa = new OAuth(request_token, access_token);

          var req = oa.GetRequestToken();
          Process.Start(oauth_token.ToString() + req.OAuthToken);
          var pin = new PinCodeDialog();
          var win = pin.ShowDialog();
          if(win == true) {
            var acc = oa.GetAccessToken(req, pin.PinCode);
            if(acc != null) {
              s.AccessToken = acc.OAuthToken;
              s.AccessTokenSecret = acc.OAuthTokenSecret;
              s.Save();
              user usr = VerifyCredentials();
              if(usr != null) {
                Authenticated(usr);
                return acc;
              }
            }
          }
          s.AccessToken = oldTok;
          s.AccessTokenSecret = oldTsc;
          s.Save();
          return null;
        }
      }
    }

    public static DateTime? parse_created_at(string str) {
        DateTime r;
        if (DateTime.TryParseExact(
        str,                                "ddd MMM dd HH:mm:ss K yyyy",
        DateTimeFormatInfo.InvariantInfo,   DateTimeStyles.None, out r))
          return r;
        else
          return null;
    }
    private Timer crawl_home_timeline_timer;
    private Timer crawl_mentions_timer;
    private Timer crawl_direct_messages_timer;
    private Timer crawl_direct_messages_sent_timer;
    private Timer crawl_lists_timeline_timer;

    public TimeSpan crawl_home_timeline_interval
    {
      get {
        return TimeSpan.FromSeconds(Properties.Settings.Default.CrawlHomeTimelineInterval);
      }
      set {
        crawl_home_timeline_timer.Change(TimeSpan.FromSeconds(0), value);
      }
    }

    public TimeSpan crawl_mentions_interval
    {
      get {
        return TimeSpan.FromSeconds(Properties.Settings.Default.CrawlMentionsInterval);
      }
      set {
        crawl_mentions_timer.Change(TimeSpan.FromSeconds(0), value);
      }
    }

    public TimeSpan crawl_direct_messages_interval {
      get {
        return TimeSpan.FromSeconds(Properties.Settings.Default.CrawlDirectMessagesInterval);
      }
      set {
        crawl_direct_messages_timer.Change(TimeSpan.FromSeconds(0), value);
      }
    }

    public TimeSpan crawl_direct_messages_sent_interval {
      get {
        return TimeSpan.FromSeconds(Properties.Settings.Default.CrawlDirectMessagesSentInterval);
      }
      set {
        crawl_direct_messages_sent_timer.Change(TimeSpan.FromSeconds(0), value);
      }
    }

    public TimeSpan crawl_lists_timeline_interval {
      get {
        return TimeSpan.FromSeconds(Properties.Settings.Default.CrawlHomeTimelineInterval);
      }
      set {
        crawl_lists_timeline_timer.Change(TimeSpan.FromSeconds(0), value);
      }
    }
  }
}
