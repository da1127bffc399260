/*
 * A preferences window bound to the application settings. It shows the authenticated user, starts
 * OAuth through the owning MainWindow, and validates and saves proxy, tweet-key and crawl-interval
 * settings. Loading sets the DataContext to the settings and subscribes to the client's
 * Authenticated event so the user label can update later. Each Commit button writes only its own
 * group of settings before calling Save. Closing hides the window rather than destroying it.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
    /// <summary>
    /// PrefWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PrefWindow : Window
    {
        public static readonly ICommand OAuthCmd = new RoutedCommand("OAuth", typeof(PrefWindow));

        public PrefWindow()
        {
            InitializeComponent();
            
            // 認証ボタンイベントの登録
            CommandBindings.Add(new CommandBinding(OAuthCmd, OAuth));
        }

        /// <summary>
        /// Does nothing if the window has no owner or the owner is not a MainWindow.
        /// </summary>
        private void OAuth(Object sender, ExecutedRoutedEventArgs e)
        {
            // 親ウィンドウを取得
            MainWindow main = Owner as MainWindow;
            if (null != main)
            {
                main.OAuth(sender, e);
            }
        }

        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            // WebProxy等の設定を取得・コントロールとバインド
            DataContext = Properties.Settings.Default;

            // 親ウィンドウを取得
            MainWindow main = Owner as MainWindow;
            // Without an owning client, the label keeps its XAML text. With one, the label is set
            // now and again on each Authenticated event.
            if (null != main && null != main.twitterClient)
            {
                SetAuthedUser(main.twitterClient.auth_user);
                main.twitterClient.Authenticated += SetAuthedUser;
            }
        }

        private void SetAuthedUser(user user)
        {
            if (user != null)
            {
                oauthing_user.Text = "@" + user.screen_name;
            }
            else
            {
                oauthing_user.Text = "<< 認証していません >>";
            }
        }

        private void CommitButton_Click(Object sender, RoutedEventArgs e)
        {
            String host = WebProxyHostTextBox.Text;
            String port = WebProxyPortTextBox.Text;
            Boolean is_collect_inputs = false;

            // The WebProxy object is built only to check the input and is then discarded.
            // int.Parse rejects a null, non-numeric or out-of-range port, and any of these leaves
            // all proxy settings unsaved.
            try {
                new WebProxy(host, int.Parse(port));
                is_collect_inputs = true;
            } catch (ArgumentNullException) {
            } catch (FormatException) {
            } catch (OverflowException) {
            }

            if (is_collect_inputs) {
                Properties.Settings conf = Properties.Settings.Default;

                // IsChecked is a nullable bool, so an indeterminate checkbox is stored as false.
                conf.UseWebProxy = use_proxy.IsChecked.GetValueOrDefault() && use_proxy.IsChecked.HasValue;
                conf.WebProxyHost = host;
                conf.WebProxyPort = port;

                conf.Save();
            }
        }

        public void HideWindow(Object sender, System.ComponentModel.CancelEventArgs ev)
        {
            PrefWindow window = sender as PrefWindow;
            if (null != window)
            {
                window.Visibility = Visibility.Hidden;
            }

            // Cancelling the close keeps this instance alive so the owner can show it again.
            ev.Cancel = true;
        }

        private void CommitTweetKeyButton_Click(Object sender, RoutedEventArgs e)
        {
            Properties.Settings conf = Properties.Settings.Default;

            MaybeM.bind<Boolean, Unit>(tweet_with_enter.IsChecked,
                (Boolean b) => {
                    conf.TweetWithEnter = b;
                    conf.Save();
                    return Unit.u;
                });
        }

        private void CommitCrawlintervalButton_Click(Object sender, RoutedEventArgs e)
        {
            Properties.Settings conf = Properties.Settings.Default;

            MaybeM.bind<UInt16, Unit>(Parse.uint16_parse(CrawlHomeTimelineIntervalTextBox.Text),
                (UInt16 home_interval) => {
                    return MaybeM.bind<UInt16, Unit>(Parse.uint16_parse(CrawlMentionsIntervalTextBox.Text),
                        (UInt16 mentions_interval) => {
                            return MaybeM.bind<UInt16, Unit>(Parse.uint16_parse(CrawlDirectMessagesIntervalTextBox.Text),
                                (UInt16 dm_interval) => {
                                    // An interval of 0 leaves the matching stored setting
                                    // unchanged.
                                    if (0 < home_interval)    conf.CrawlHomeTimelineInterval    = home_interval;
                                    if (0 < mentions_interval)conf.CrawlMentionsInterval        = mentions_interval;
                                    if (0 < dm_interval)      conf.CrawlDirectMessagesInterval  = dm_interval;
                                    return null;
                                });
                        });
                });

            // Save runs whatever the parse results are, so it also runs when nothing was changed.
            conf.Save();
        }
    }
}
