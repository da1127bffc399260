/*
 * Main window of a Twitter client: it wires routed commands and keys to handlers, sets up the web
 * proxy, creates the Twitter client and binds its timelines to the tab list boxes. Most handlers
 * use the twitterClient field, which is created in Window_Loaded, and SelectedTweet, which reads
 * the current tab's selected item. Composing is split over calls: ReplyTo or dm_button_Click store
 * attention_tweet and set kind, and tweet_button_Click later reads both, sends, and resets kind to
 * Update. Two SettingsSaving handlers added at load re-apply the Enter-key choice and the crawl
 * intervals whenever settings are saved.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Data.SqlServerCe;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.Generic;
using ScomberWPF.Prelude;
using ScomberWPF.twitter;

namespace ScomberWPF
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Connection string for the SQL Server CE file under the DataDirectory folder; it is
        /// passed as the first argument to the Twitter constructor in Window_Loaded.
        /// </summary>
        public static readonly string database = "Data Source=|DataDirectory|\\timeline_database.sdf; Persist Security Info=True";
        /// <summary>
        /// Routed commands shared by the window; the constructor binds each one to a handler of the
        /// same purpose, and the input bindings set up there map keys to them.
        /// </summary>
        public static readonly ICommand NewLineCommand = new RoutedCommand("NewLine", typeof(MainWindow));
        public static readonly ICommand TweetCommand = new RoutedCommand("Tweet", typeof(MainWindow));
        public static readonly ICommand ReplyToCommand = new RoutedCommand("ReplyTo", typeof(MainWindow));
        public static readonly ICommand OAuthCommand = new RoutedCommand("OAuth", typeof(MainWindow));
        public static readonly ICommand OpenPrefWindowCommand = new RoutedCommand("OpenPrefWindow", typeof(MainWindow));
        public static readonly ICommand OpenAboudWindowCommand = new RoutedCommand("OpenAboutWindow", typeof(MainWindow));
        public static readonly ICommand OpenSiteCommand = new RoutedCommand("OpenOfficialSite", typeof(MainWindow));
        public static readonly ICommand NextStatusCommand = new RoutedCommand("NextStatus", typeof(MainWindow));
        public static readonly ICommand PrevStatusCommand = new RoutedCommand("PrevStatus", typeof(MainWindow));
        public static readonly ICommand TopStatusCommand = new RoutedCommand("TopStatus", typeof(MainWindow));
        public static readonly ICommand BottomStatusCommand = new RoutedCommand("BottomStatus", typeof(MainWindow));

        /// <summary>
        /// Passed as the second argument to the Twitter constructor.
        /// </summary>
        private const int initial_load = 200;
        public Twitter twitterClient;
        private PrefWindow preference;
        private AboutWindow about;
        /// <summary>
        /// The two text-box bindings are kept in fields so the SettingsSaving handler can remove
        /// these exact instances before adding the new pair; otherwise Enter would end up bound
        /// twice.
        /// </summary>
        private KeyBinding TweetKeyBind;
        private KeyBinding NewLineKeyBind;
        /// <summary>
        /// Chooses which call tweet_button_Click makes with the text box contents.
        /// </summary>
        private enum TweetKind
        {
            Update,
            Reply,
            DirectMessage
        }
        private TweetKind kind = TweetKind.Update;
        /// <summary>
        /// Tweet being answered or whose author gets the direct message; read only when kind is
        /// Reply or DirectMessage, and never cleared after a send.
        /// </summary>
        private Tweet attention_tweet;

        /// <summary>
        /// Vi-style navigation for a timeline list: J next, K previous, 0 (the top-row digit key)
        /// first, Shift+G last. The constructor applies it to all four list boxes.
        /// </summary>
        static void AddKeybind(ListBox list)
        {
            list.InputBindings.Add(new KeyBinding() { Command = MainWindow.NextStatusCommand, Key = Key.J });
            list.InputBindings.Add(new KeyBinding() { Command = MainWindow.PrevStatusCommand, Key = Key.K });
            list.InputBindings.Add(new KeyBinding() { Command = MainWindow.TopStatusCommand, Key = Key.D0 });
            list.InputBindings.Add(new KeyBinding() { Command = MainWindow.BottomStatusCommand, Key = Key.G, Modifiers = ModifierKeys.Shift });
        }

        public MainWindow()
        {
            InitializeComponent();
            this.CommandBindings.Add(new CommandBinding(MainWindow.NewLineCommand, NewLine));
            this.CommandBindings.Add(new CommandBinding(MainWindow.TweetCommand, Tweet));
            this.CommandBindings.Add(new CommandBinding(MainWindow.ReplyToCommand, ReplyTo));
            this.CommandBindings.Add(new CommandBinding(MainWindow.OAuthCommand, OAuth));
            this.CommandBindings.Add(new CommandBinding(MainWindow.OpenPrefWindowCommand, OpenPrefWindow));
            this.CommandBindings.Add(new CommandBinding(MainWindow.OpenAboudWindowCommand, OpenAboutWindow));
            this.CommandBindings.Add(new CommandBinding(MainWindow.NextStatusCommand, NextStatus));
            this.CommandBindings.Add(new CommandBinding(MainWindow.PrevStatusCommand, PrevStatus));
            this.CommandBindings.Add(new CommandBinding(MainWindow.TopStatusCommand, TopStatus));
            this.CommandBindings.Add(new CommandBinding(MainWindow.BottomStatusCommand, BottomStatus));
            this.CommandBindings.Add(new CommandBinding(MainWindow.OpenSiteCommand, OpenOfficialSite));

            // Enter on a selected home or mentions item starts a reply to it.
            HomeTimeLineListBox.InputBindings.Add(new KeyBinding(MainWindow.ReplyToCommand, new KeyGesture(Key.Return)));
            MentionsListBox.InputBindings.Add(new KeyBinding(MainWindow.ReplyToCommand, new KeyGesture(Key.Return)));

            // TweetWithEnter swaps the two gestures: when true, Enter sends and Ctrl+Enter inserts
            // a newline; when false, Ctrl+Enter sends and Enter inserts a newline. The
            // SettingsSaving handler in Window_Loaded repeats this choice, so the two must be kept
            // in step.
            if (Properties.Settings.Default.TweetWithEnter)
            {
                TweetKeyBind = new KeyBinding()
                {
                    Command = MainWindow.TweetCommand,
                    Key = Key.Return
                };
                NewLineKeyBind = new KeyBinding()
                {
                    Command = MainWindow.NewLineCommand,
                    Key = Key.Return,
                    Modifiers = ModifierKeys.Control
                };
            }
            else
            {
                TweetKeyBind = new KeyBinding()
                {
                    Command = MainWindow.TweetCommand,
                    Key = Key.Return,
                    Modifiers = ModifierKeys.Control
                };
                NewLineKeyBind = new KeyBinding()
                {
                    Command = MainWindow.NewLineCommand,
                    Key = Key.Return
                };
            }

            textBox1.InputBindings.Add(TweetKeyBind);
            textBox1.InputBindings.Add(NewLineKeyBind);

            AddKeybind(HomeTimeLineListBox);
            AddKeybind(MentionsListBox);
            AddKeybind(DirectMessageListBox);
            AddKeybind(ListsListBox);
        }

        /// <summary>
        /// The lists tab is looked up by name because its list box is nested and not the tab's
        /// Content; every other tab's Content is cast directly. Yields null when no TabItem is
        /// selected or the content is not a ListBox.
        /// </summary>
        private ListBox SelectedListBox
        {
            get
            {
                TabItem tab = TimelineTab.SelectedItem as TabItem;

                if (tab != null)
                {
                    if (tab.Name == "lists")
                    {
                        return tab.FindName("ListsListBox") as ListBox;
                    }
                    else
                    {
                        return tab.Content as ListBox;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Casts the selected item to TweetView and takes its impl, so only items wrapped in
        /// TweetView yield a Tweet.
        /// </summary>
        private Tweet SelectedTweet
        {
            get
            {
                return SelectedListBox
                    .bind(listbox => (listbox.SelectedItem as TweetView).bind(view => view.impl));
            }
        }

        private DirectMessage SelectedDirectMessage
        {
            get
            {
                return SelectedListBox
                    .bind(listbox => listbox.SelectedItem as DirectMessage);
            }
        }

        /// <summary>
        /// Selects the first item and scrolls it into view.
        /// </summary>
        private void TopStatus(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedListBox.bind(listbox =>
            {
                listbox.SelectedIndex = 0;
                listbox.ScrollIntoView(listbox.SelectedItem);
                return Unit.u;
            });
        }

        private void BottomStatus(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedListBox.bind(listbox =>
            {
                // Last index is Count - 1; with 5 items, index 4 is selected.
                listbox.SelectedIndex = listbox.Items.Count - 1;
                listbox.ScrollIntoView(listbox.SelectedItem);
                return Unit.u;
            });
        }

        /// <summary>
        /// With nothing selected (index -1) the first item is selected; otherwise the selection
        /// moves down by one.
        /// </summary>
        private void NextStatus(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedListBox.bind(listbox =>
            {
                int index = listbox.SelectedIndex;
                if (index == -1)
                {
                    listbox.SelectedIndex = 0;
                }
                else
                {
                    listbox.SelectedIndex += 1;
                }
                listbox.ScrollIntoView(listbox.SelectedItem);

                return Unit.u;
            });
        }

        private void PrevStatus(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedListBox.bind(listbox =>
            {
                int index = listbox.SelectedIndex;

                // Stops at the top: from index 3 the selection moves to 2, while from 0 or -1 it
                // stays or goes to 0.
                if (index == -1 || index == 0)
                {
                    listbox.SelectedIndex = 0;
                }
                else
                {
                    listbox.SelectedIndex -= 1;
                }
                listbox.ScrollIntoView(listbox.SelectedItem);

                return Unit.u;
            });
        }

        /// <summary>
        /// The preferences window is created once and kept in the field; later calls focus the same
        /// instance and make it visible again. Its Closing event is wired to the window's own
        /// HideWindow.
        /// </summary>
        private void OpenPrefWindow(object sender, ExecutedRoutedEventArgs e)
        {
            if (preference != null)
            {
                preference.Focus();
            }
            else
            {
                preference = new PrefWindow();
                preference.Owner = this;
                preference.Closing += preference.HideWindow;
            }
            preference.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same single-instance pattern as OpenPrefWindow, for the about window.
        /// </summary>
        private void OpenAboutWindow(object sender, ExecutedRoutedEventArgs e)
        {
            if (about != null)
            {
                about.Focus();
            }
            else
            {
                about = new AboutWindow();
                about.Owner = this;
                about.Closing += about.HideWindow;
            }
            about.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs the client's authorization and reports the outcome: a non-null token counts as
        /// success. Window_Loaded triggers it through OAuthCommand when a stored token is missing.
        /// </summary>
        public void OAuth(object sender, ExecutedRoutedEventArgs e)
        {
            AccessToken token = twitterClient.OAuth();

            if (token != null)
            {
                MessageBox.Show("認証が完了しました．");
            }
            else
            {
                MessageBox.Show("認証に失敗しました．");
            }
        }

        private void ReplyTo(object sender, ExecutedRoutedEventArgs e)
        {
            SelectedTweet.bind(tweet =>
            {
                // Prefills the text box with the author's handle, e.g. "@abc ", replacing any
                // draft text.
                textBox1.Text = '@' + tweet.user.screen_name + ' ';
                attention_tweet = tweet;
                kind = TweetKind.Reply;
                return Unit.u;
            });
        }

        private void fav_button_Click(object sender, RoutedEventArgs e)
        {
            SelectedTweet.bind(tweet =>
            {
                twitterClient.Favorite(tweet.id);

                return Unit.u;
            });
        }

        private void profile_button_Click(object sender, RoutedEventArgs e)
        {
            SelectedTweet.bind(tweet =>
            {
                // A new profile window is opened on every click, built from the tweet's author and
                // the shared client.
                profile pw = new profile(tweet.user, twitterClient);
                pw.Visibility = Visibility.Visible;

                return Unit.u;
            });
        }

        private void rt_button_Click(object sender, RoutedEventArgs e)
        {
            SelectedTweet.bind(tweet =>
            {
                twitterClient.Retweet(tweet.id);

                return Unit.u;
            });
        }

        /// <summary>
        /// Binds the header icon's Source to the user's profile_image_url_https, so the image
        /// follows that property; the Image is found by the name "icon" in the timeline tab's
        /// header StackPanel and sized 20 by 20. Nothing happens if either lookup fails.
        /// </summary>
        private void SetProfileImage(user user)
        {
            Binding binding = new Binding("profile_image_url_https");
            binding.Source = user;

            var stack = this.timeline.Header as StackPanel;
            if (stack != null)
            {
                var image = stack.FindName("icon") as Image;
                if (image != null)
                {
                    image.SetBinding(Image.SourceProperty, binding);
                    image.Width = 20;
                    image.Height = 20;
                }
            }
        }

        /// <summary>
        /// Setup runs in order: proxy, key-binding refresh on save, client creation, authorization
        /// if tokens are missing, interval refresh on save, profile icon, list views and the
        /// rate-limit bar.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var conf = Properties.Settings.Default;

            if (conf.UseWebProxy)
            {
                var hostname = conf.WebProxyHost;
                var _port = conf.WebProxyPort;

                // A stored port that is not a 16-bit unsigned number is reported, and no proxy is
                // set from it; loading goes on.
                var port = Parse.uint16_parse(_port);

                // A port that fails to parse leaves the proxy unset and shows its stored text in a
                // message box.
                if (port.HasValue)
                    System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(hostname, port.Value);
                else
                    MessageBox.Show("プロキシのポート番号が正しくありません: " + _port);
            }
            else
            {
                // A null default proxy makes web requests connect directly, without any system
                // proxy.
                System.Net.WebRequest.DefaultWebProxy = null;
            }

            conf.SettingsSaving += (send, ev) =>
            {
                // A cancelled save leaves the current bindings in place.
                if (ev.Cancel)
                {
                    return;
                }

                textBox1.InputBindings.Remove(TweetKeyBind);
                textBox1.InputBindings.Remove(NewLineKeyBind);

                if (conf.TweetWithEnter)
                {
                    TweetKeyBind = new KeyBinding()
                    {
                        Command = MainWindow.TweetCommand,
                        Key = Key.Return
                    };
                    NewLineKeyBind = new KeyBinding()
                    {
                        Command = MainWindow.NewLineCommand,
                        Key = Key.Return,
                        Modifiers = ModifierKeys.Control
                    };
                }
                else
                {
                    TweetKeyBind = new KeyBinding()
                    {
                        Command = MainWindow.TweetCommand,
                        Key = Key.Return,
                        Modifiers = ModifierKeys.Control
                    };
                    NewLineKeyBind = new KeyBinding()
                    {
                        Command = MainWindow.NewLineCommand,
                        Key = Key.Return
                    };
                }
                textBox1.InputBindings.Add(TweetKeyBind);
                textBox1.InputBindings.Add(NewLineKeyBind);
            };
            
            //ここから処理が始まる．
            twitterClient = new Twitter(MainWindow.database, MainWindow.initial_load);

            // Either access token being null or empty starts authorization at once.
            if (new[] { conf.AccessToken, conf.AccessTokenSecret }
                .Any(string.IsNullOrEmpty))
            {
                MainWindow.OAuthCommand.Execute(null);
            }

            // Copies the crawl intervals, stored as seconds, into the client on each save; a value
            // of 60 becomes a one-minute TimeSpan.
            conf.SettingsSaving += (_, ev) =>
            {
                twitterClient.crawl_home_timeline_interval = TimeSpan.FromSeconds(conf.CrawlHomeTimelineInterval);
                twitterClient.crawl_mentions_interval = TimeSpan.FromSeconds(conf.CrawlMentionsInterval);
                twitterClient.crawl_direct_messages_interval = TimeSpan.FromSeconds(conf.CrawlDirectMessagesInterval);
            };

            // Sets the icon now if the client already has a user, and again whenever the
            // Authenticated event fires.
            if (twitterClient.auth_user != null)
            {
                SetProfileImage(twitterClient.auth_user);
            }
            twitterClient.Authenticated += SetProfileImage;

            // Home and mentions are two views over the same tweets collection; each view keeps its
            // own sort and filter, so the mentions filter does not hide anything on the home tab.
            var homelist = new ListCollectionView(twitterClient.timeline.tweets);
            var men = new ListCollectionView(twitterClient.timeline.tweets);
            var dm = new ListCollectionView(twitterClient.timeline.direct_messages);
            var list = new ListCollectionView(twitterClient.timeline.list_timelines);

            homelist.SortDescriptions.Add(new SortDescription("created_at", ListSortDirection.Descending));
            men.SortDescriptions.Add(new SortDescription("created_at", ListSortDirection.Descending));
            dm.SortDescriptions.Add(new SortDescription("created_at", ListSortDirection.Descending));
            // List timelines are ordered by the Item1.name property path, descending.
            list.SortDescriptions.Add(new SortDescription("Item1.name", ListSortDirection.Descending));

            HomeTimeLineListBox.ItemsSource = homelist;
            MentionsListBox.ItemsSource = men;
            DirectMessageListBox.ItemsSource = dm;
            SubscribedList.ItemsSource = list;

            // A tweet counts as a mention only when it is a reply to the signed-in user's id;
            // non-TweetView items, tweets with no reply target, and every item while auth_user is
            // null are excluded.
            men.Filter = item =>
            {
                var status = item as TweetView;

                if (status != null && status.in_reply_to_user_id != null && twitterClient.auth_user != null)
                {
                    return status.in_reply_to_user_id.Value == twitterClient.auth_user.id;
                }

                return false;
            };

            // Refresh re-applies each view's sort and filter.
            homelist.Refresh();
            men.Refresh();
            dm.Refresh();
            list.Refresh();

            // Before the context menu opens, Delete is enabled only for the signed-in user's own
            // tweet and RT only for others' tweets; the items are found by the names "Delete" and
            // "RT".
            TimelineTab.ContextMenuOpening += (obj, ev) =>
            {
                var tweet = SelectedTweet;

                if (tweet != null)
                {
                    SelectedListBox.ContextMenu.Items
                        .find_if<MenuItem>(m => m.Name == "Delete")
                        .bind(box =>
                        {
                            box.IsEnabled = tweet.user.id == twitterClient.auth_user.id;
                            return Unit.u;
                        });
                    SelectedListBox.ContextMenu.Items
                        .find_if<MenuItem>(m => m.Name == "RT")
                        .bind(box =>
                        {
                            box.IsEnabled = tweet.user.id != twitterClient.auth_user.id;
                            return Unit.u;
                        });
                }
            };

            // The progress bar shows remaining API calls against the hourly limit; with 150 of 350
            // left it is about 43% full.
            Binding binding1 = new Binding("remaining_hits");
            Binding binding2 = new Binding("hourly_limit");
            binding1.Source = twitterClient.rate_limit;
            binding2.Source = twitterClient.rate_limit;

            api_limit_progress_bar.SetBinding(ProgressBar.ValueProperty, binding1);
            api_limit_progress_bar.SetBinding(ProgressBar.MaximumProperty, binding2);
        }

        /// <summary>
        /// Refreshes mentions, home and the user's subscribed lists in that order, only once a user
        /// is authenticated. An exception stops the later updates.
        /// </summary>
        private void update_button_Click(object sender, RoutedEventArgs e)
        {
            if (twitterClient != null && twitterClient.auth_user != null)
            {
                try
                {
                    twitterClient.UpdateMention();
                    twitterClient.UpdateHomeTimeLine();
                    twitterClient.UpdateSubscribedList(twitterClient.auth_user.id, null);
                }
                catch (System.Net.WebException ex)
                {
                    // A protocol error ends the method without a message, whatever its HTTP
                    // status; a WebException of any other status is thrown again.
                    if (ex.Status == System.Net.WebExceptionStatus.ProtocolError)
                    {
                        if (((System.Net.HttpWebResponse)ex.Response).StatusCode == System.Net.HttpStatusCode.InternalServerError)
                        {
                            return;
                        }
                    }
                    else
                    {
                        throw ex;
                    }
                }
            }
        }

        private void ExitClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Deletes the selected tweet by id; the context menu enables Delete only for the user's
        /// own tweets.
        /// </summary>
        private void DeleteTweetClick(object sender, RoutedEventArgs e)
        {
            SelectedTweet.bind(tweet =>
            {
                twitterClient.StatusesDestroy(tweet.id);

                return Unit.u;
            });
        }

        private void UnfollowUserClick(object sender, RoutedEventArgs e)
        {
            SelectedTweet.bind(tweet =>
            {
                // Unfollows the author of the selected tweet, passing both the id and the screen
                // name.
                twitterClient.Unfollow(tweet.user.id, tweet.user.screen_name);

                return Unit.u;
            });
        }

        /// <summary>
        /// The Tweet command shares the button's path, so keyboard and button sends behave the
        /// same.
        /// </summary>
        private void Tweet(object sender, ExecutedRoutedEventArgs e)
        {
            tweet_button_Click(sender, e);
        }

        /// <summary>
        /// Setting Text moves the caret, so it is restored just after the inserted newline: with
        /// the caret at 5 in "hello world", the text becomes "hello\n world" and the caret goes to
        /// 6.
        /// </summary>
        private void NewLine(object sender, ExecutedRoutedEventArgs e)
        {
            var caret_index = textBox1.CaretIndex;
            textBox1.Text = textBox1.Text.Insert(caret_index, "\n");
            textBox1.CaretIndex = caret_index + 1;
        }

        private void tweet_button_Click(object sender, RoutedEventArgs e)
        {
            // Empty text sends nothing and keeps the current kind and target.
            if (textBox1.Text == "")
            {
                return;
            }
            else if (kind == TweetKind.Update)
            {
                twitterClient.Update(textBox1.Text, null);
            }
            else if (kind == TweetKind.Reply)
            {
                // The reply is linked to the stored tweet's id, even if the selection has changed
                // since ReplyTo.
                twitterClient.Update(textBox1.Text, attention_tweet.id);
            }
            else if (kind == TweetKind.DirectMessage)
            {
                // The DM is addressed by user id. The "D @name " prefix that dm_button_Click put
                // in the text only marks the draft and is not sent.
                var prefix = "D @" + attention_tweet.user.screen_name + " ";
                // With prefix "D @abc " and text "D @abc hi", only "hi" is sent; if the prefix was
                // edited away, the whole text is sent.
                var text = textBox1.Text.StartsWith(prefix) ? textBox1.Text.Substring(prefix.Length) : textBox1.Text;
                twitterClient.PostDirectMessage(attention_tweet.user.id, null, text);
            }

            // After any send the box is cleared and the next send is a plain update.
            textBox1.Text = "";
            kind = TweetKind.Update;
        }

        private void dm_button_Click(object sender, RoutedEventArgs e)
        {
            SelectedTweet.bind(tweet =>
            {
                // Marks the draft as a direct message to the selected tweet's author;
                // tweet_button_Click strips this same prefix before sending.
                textBox1.Text = "D @" + tweet.user.screen_name + " ";
                attention_tweet = tweet;
                kind = TweetKind.DirectMessage;

                return Unit.u;
            });
        }

        /// <summary>
        /// The link is opened in the default browser, and the event is marked handled. A link with
        /// no address does nothing. The profile and client links share this handler.
        /// </summary>
        private void JumpToTwitterProfile(object sender, RoutedEventArgs e)
        {
            var source = e.Source as Hyperlink;

            if (source != null && source.NavigateUri != null)
            {
                System.Diagnostics.Process.Start(
                    new ProcessStartInfo(source.NavigateUri.AbsoluteUri)
                );
                e.Handled = true;
            }
        }

        /// <summary>
        /// The command parameter must be a TextBlock whose Text is the address to open; with any
        /// other parameter the command does nothing and stays unhandled.
        /// </summary>
        private void OpenOfficialSite(object sender, ExecutedRoutedEventArgs e)
        {
            var tb = e.Parameter as TextBlock;
            if (tb != null)
            {
                System.Diagnostics.Process.Start(
                    new ProcessStartInfo(tb.Text)
                );
                e.Handled = true;
            }
        }

        private void ClientLinkClick(object sender, RoutedEventArgs e)
        {
            JumpToTwitterProfile(sender, e);
        }

        private void ProfileImageClick(object sender, RoutedEventArgs e)
        {
            JumpToTwitterProfile(sender, e);
        }

        private void SubscribedList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
