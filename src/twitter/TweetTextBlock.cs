/*
 * Renders tweet text, with its entities as clickable inlines, inside a TextBlock. Setting Text to
 * a pair of raw text and Entities runs OnRichTextPropertyChanged, which sorts all entity start
 * offsets, emits plain Runs for the gaps and asks link, mention, hashtag or media for a Hyperlink
 * at each entity. All hyperlinks share the static handlers: RequestNavigate opens http and https
 * targets externally, and the mouse handlers turn a link red while hovered and blue again
 * afterwards.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Diagnostics;
using System.Windows.Input;

namespace ScomberWPF.twitter
{
    /*
     * TweetTextBlock
     * ツイート専用のTextBlock
     * Inlines[]にRunとHyperlinkを格納する
     */
    public class TweetTextBlock : TextBlock
    {
        /// <summary>
        /// Registered under the name "Text" with this class as owner, so it is separate from
        /// TextBlock's own TextProperty. The Text property below hides TextBlock.Text only for code
        /// that holds a TweetTextBlock reference.
        /// </summary>
        public static readonly DependencyProperty RichTextProperty = prop_register<Tuple<string, Entities>>("Text");

        /// <summary>
        /// Registers a property of type T with a null default, and every change to it goes through
        /// OnRichTextPropertyChanged.
        /// </summary>
        private static DependencyProperty prop_register<T>(string field)
        {
            return DependencyProperty.Register(
                field,
                typeof(T),
                typeof(TweetTextBlock),
                new PropertyMetadata(null, new PropertyChangedCallback(OnRichTextPropertyChanged))
                );
        }

        public Tuple<string, Entities> Text
        {
            get { return (Tuple<string, Entities>)GetValue(RichTextProperty); }
            set { SetValue(RichTextProperty, value); }
        }

        /// <summary>
        /// Shows the short display text and navigates to url.entity, while the tooltip and the copy
        /// menu item use the expanded address.
        /// </summary>
        private Hyperlink link(EntityUrl uri)
        {
            var h = new Hyperlink();
            // No underline: colour alone marks the link, and the mouse handlers switch it.
            h.TextDecorations = null;
            h.Foreground = Brushes.Blue;
            h.NavigateUri = uri.url.entity;
            h.RequestNavigate += RequestNavigate;
            h.MouseEnter += link_MouseEnter;
            h.MouseLeave += link_MouseLeave;
            h.Inlines.Add(new Run(uri.display));

            h.ToolTip = new ToolTip { Content = new TextBlock(new Run(uri.expanded.ToString())) };
            h.ContextMenu = new ContextMenu();
            var mi = new MenuItem { Header = "クリップボードにURLをコピー" };
            mi.Click += (object obj, RoutedEventArgs _) => { Clipboard.SetText(uri.expanded.ToString()); };
            h.ContextMenu.Items.Add(mi);
            return h;
        }

        private Hyperlink mention(EntityMention mention)
        {
            var h = new Hyperlink();
            h.TextDecorations = null;
            h.Foreground = Brushes.Blue;
            // The link text is rebuilt from screen_name with a leading '@' rather than cut from
            // the tweet text.
            h.NavigateUri = new Uri("https://twitter.com/" + mention.screen_name.entity);
            h.RequestNavigate += RequestNavigate;
            h.MouseEnter += link_MouseEnter;
            h.MouseLeave += link_MouseLeave;
            h.Inlines.Add(new Run("@" + mention.screen_name.entity));

            h.ToolTip = new ToolTip { Content = new TextBlock(new Run(mention.name + "/" + mention.screen_name.entity)) };
            return h;
        }

        private Hyperlink hashtag(EntityHashtag hashtag)
        {
            var h = new Hyperlink();
            h.TextDecorations = null;
            h.Foreground = Brushes.Blue;
            // The hashtag text is appended to the address unencoded.
            h.NavigateUri = new Uri("https://twitter.com/#!/search/" + hashtag.text.entity);
            h.RequestNavigate += RequestNavigate;
            h.MouseEnter += link_MouseEnter;
            h.MouseLeave += link_MouseLeave;
            h.Inlines.Add(new Run("#" + hashtag.text.entity));

            h.ToolTip = new ToolTip { Content = new TextBlock(new Run(hashtag.text.entity)) };
            return h;
        }

        private Hyperlink media(EntityMedia media)
        {
            var h = new Hyperlink();
            h.TextDecorations = null;
            h.Foreground = Brushes.Blue;
            h.NavigateUri = media.url.entity;
            h.RequestNavigate += RequestNavigate;
            h.MouseEnter += link_MouseEnter;
            h.MouseLeave += link_MouseLeave;
            h.Inlines.Add(new Run(media.display_url));

            // BeginInit and EndInit bracket the settings so the decode size is set before loading
            // starts. The image is decoded at the small width and height rather than at full size.
            var bi = new BitmapImage();
            bi.BeginInit();
            bi.DecodePixelHeight = media.sizes.small.h;
            bi.DecodePixelWidth = media.sizes.small.w;
            bi.UriSource = media.media_url_https;
            bi.EndInit();
            var im = new Image();
            im.Source = bi;
            h.ToolTip = new ToolTip { Content = im, Height=media.sizes.small.h, Width=media.sizes.small.w };
            h.ContextMenu = new ContextMenu();
            var mi = new MenuItem { Header = "クリップボードにURLをコピー" };
            // Copies the image address, not the link's navigation target.
            mi.Click += (object obj, RoutedEventArgs _) => { Clipboard.SetText(media.media_url_https.ToString()); };
            h.ContextMenu.Items.Add(mi);
            return h;
        }

        /// <summary>
        /// When the new value is null the method returns without touching the inlines, so setting
        /// Text to null leaves the earlier content shown.
        /// </summary>
        private static void OnRichTextPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var tb = obj as TweetTextBlock;
            var t = e.NewValue as Tuple<string, Entities>;

            if (tb == null || t == null)
            {
                return;
            }

            // A new value replaces the inlines an earlier one built, as when a list item is reused.
            tb.Inlines.Clear();

            // Start offsets of all four entity kinds, merged and sorted ascending. The entity at
            // each offset is found afterwards by searching the lists.
            var enabledEntities =
                from v in t.Item2.urls.Select(v => v.begin_offset)
                    .Concat(t.Item2.mentions.Select(v => v.begin_offset))
                    .Concat(t.Item2.hashtags.Select(v => v.begin_offset))
                    .Concat(t.Item2.medias.Select(v => v.begin_offset))
                orderby v
                select v
                ;

            // Index just past the last rendered entity. Offsets are string indices into Item1, so
            // each start must be at or after the previous end and every end must lie within the
            // text, or Substring throws.
            var last_end_offset = 0;
            foreach (var offset in enabledEntities)
            {
                // Example: text "hi @bob x" with a mention spanning 3 to 7 gives Run "hi " from
                // Substring(0, 3), then the @bob link, then Run " x" after the loop. Adjacent
                // entities produce an empty Run here.
                tb.Inlines.Add(new Run(t.Item1.Substring(last_end_offset, offset - last_end_offset)));

                // Kinds are checked in the order url, mention, hashtag, media, and the first one
                // starting at this offset is used.
                var eu = t.Item2.urls.Find(x => x.begin_offset == offset);
                if (eu != null) 
                {
                    tb.Inlines.Add(tb.link(eu));
                    last_end_offset = eu.end_offset;
                    continue;
                }

                var em = t.Item2.mentions.Find(x => x.begin_offset == offset);
                if (em != null)
                {
                    tb.Inlines.Add(tb.mention(em));
                    last_end_offset = em.end_offset;
                    continue;
                }

                var eh = t.Item2.hashtags.Find(x => x.begin_offset == offset);
                if (eh != null)
                {
                    tb.Inlines.Add(tb.hashtag(eh));
                    last_end_offset = eh.end_offset;
                    continue;
                }

                var ey = t.Item2.medias.Find(x => x.begin_offset == offset);
                if (ey != null)
                {
                    tb.Inlines.Add(tb.media(ey));
                    last_end_offset = ey.end_offset;
                    continue;
                }

            }

            // Appends any text after the last entity, or the whole text when there are no
            // entities.
            if (last_end_offset < t.Item1.Length)
            {
                tb.Inlines.Add(new Run(t.Item1.Substring(last_end_offset)));
            }
        }

        
        /// <summary>
        /// Only http and https addresses are handed to the shell to open; other schemes are
        /// ignored. Handled is set in every case so no further navigation is attempted.
        /// </summary>
        public static void RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            if (e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps)
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            e.Handled = true;
        }

        /// <summary>
        /// The cast lets the handler ignore any sender that is not a Hyperlink.
        /// </summary>
        public static void link_MouseEnter(object sender, MouseEventArgs e)
        {
            var h = sender as Hyperlink;
            if (h == null) return;
            h.Foreground = Brushes.Red;
        }

        /// <summary>
        /// Restores blue only for a hyperlink whose parent is a TextBlock, which holds for each one
        /// added to this block's inlines.
        /// </summary>
        public static void link_MouseLeave(object sender, MouseEventArgs e)
        {
            var h = sender as Hyperlink;
            var p = h.Parent as TextBlock;
            if (h == null || p == null)
                return;
            h.Foreground = Brushes.Blue;
        }
    }
}
