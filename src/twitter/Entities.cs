/*
 * Holds immutable Twitter entity records (mentions, URLs, hashtags and photo media), each carrying
 * a begin/end character span, and builds them from an XML entities node. Every entity type
 * implements IBound: it exposes begin_offset and end_offset, and WithBound returns a copy that
 * changes only the span and keeps the payload. Entities.fromXml walks the four optional child
 * lists and parses each entry's start and end attributes with parse_int. It chains the remaining
 * pieces through MaybeM.bind, so an entry with an unparsable number is left out instead of failing
 * the node. An ArgumentException raised while building any entry is shown in a message box and
 * discards the whole result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
    /// <summary>
    /// Bare span with no payload; as a value type, each copy is independent of the one it came
    /// from.
    /// </summary>
    public struct Bound : IBound<int, Bound>
    {
        /// <summary>
        /// Reads only the two IBoundCore offsets from b, so any span-bearing object can supply the
        /// new bounds.
        /// </summary>
        public Bound WithBound(IBoundCore<int> b)
        {
            return new Bound(b.begin_offset, b.end_offset);
        }

        /// <summary>
        /// The this() call zero-initialises the struct so that, under older C# definite-assignment
        /// rules, the auto-property setters may be used inside the constructor.
        /// </summary>
        public Bound(int begin_offset, int end_offset)
            : this()
        {
            this.begin_offset = begin_offset;
            this.end_offset = end_offset;
        }

        /// <summary>
        /// In the shown code only the constructor assigns these, so a Bound keeps its span;
        /// WithBound is how a different span is obtained.
        /// </summary>
        public int begin_offset { get; private set; }
        public int end_offset { get; private set; }
    }

    /// <summary>
    /// Pairs a payload of any type with its span; each of the four entity classes below holds one
    /// and forwards begin_offset and end_offset to it.
    /// </summary>
    public class IndiciesEntity<T> : IBound<int, IndiciesEntity<T>>
    {
        public IndiciesEntity(T entity, int begin_offset, int end_offset)
        {
            this.entity = entity;
            this.begin_offset = begin_offset;
            this.end_offset = end_offset;
        }

        public int begin_offset { get; private set; }
        public int end_offset { get; private set; }

        /// <summary>
        /// Never reassigned after construction; WithBound hands this same payload to the copy.
        /// </summary>
        public readonly T entity;

        /// <summary>
        /// Returns a new instance and leaves this one untouched; for example, an entity spanning
        /// 5–12, given b spanning 0–7, yields a copy spanning 0–7 around the same payload.
        /// </summary>
        public IndiciesEntity<T> WithBound(IBoundCore<int> b)
        {
            return new IndiciesEntity<T>(this.entity, b.begin_offset, b.end_offset);
        }
    }

    // 1. /url-shortener-url
    // 2. https?://t.co/...
    public class EntityUrl : IBound<int, EntityUrl>
    {
        /// <summary>
        /// The span lives in url, and begin_offset and end_offset read through it, so url must be
        /// set for them to work.
        /// </summary>
        public EntityUrl(IndiciesEntity<Uri> url, Uri expanded, string display)
        {
            this.url = url;
            this.expanded = expanded;
            this.display = display;
        }
        public int begin_offset { get { return url.begin_offset; } }
        public int end_offset { get { return url.end_offset; } }

        /// <summary>
        /// Only url is rebuilt with the new span; expanded and display are shared with the
        /// original.
        /// </summary>
        public EntityUrl WithBound(IBoundCore<int> b)
        {
            return new EntityUrl(this.url.WithBound(b), this.expanded, this.display);
        }

        public readonly IndiciesEntity<Uri> url;
        public readonly Uri expanded;
        public readonly string display;
    }

    // Twitter media
    // twitter photo/post
    public class EntityMedia : IBound<int, EntityMedia>
    {
        /// <summary>
        /// Only one kind exists, matching fromXml, which keeps photo entries alone.
        /// </summary>
        public enum media_type { photo }

        public struct Sizes
        {
            public struct Size
            {
                public enum resize_type
                {
                    crop,
                    fit
                }

                /// <summary>
                /// Maps only the exact lowercase strings crop and fit; any other text yields null,
                /// while a null argument throws ArgumentNullException.
                /// </summary>
                public static resize_type ? from(string s)
                {
                    if (s == null) throw new ArgumentNullException("s");
                    if (s == "crop") return resize_type.crop;
                    if (s == "fit") return resize_type.fit;
                    return null;
                }

                public Size(resize_type resize, int h, int w)
                {
                    this.resize = resize;
                    this.h = h;
                    this.w = w;
                }

                /// <summary>
                /// Reads h and w with parse_int and resize as crop or fit, and returns null if
                /// either number fails or resize is another word, which makes the media chain skip
                /// the photo. For example, h 150, w 150 and resize crop give Size(crop, 150, 150).
                /// The h, w and resize elements must exist with text, because their FirstChild is
                /// read directly.
                /// </summary>
                public static Size? fromXml(XmlNode xml)
                {
                    return MaybeM.bind<int, Size>(
                        Entities.parse_int(xml["h"].FirstChild.Value),
                        (int h) => MaybeM.bind<int, Size>(
                        Entities.parse_int(xml["w"].FirstChild.Value),
                        (int w) =>
                    {
                        resize_type a;
                        if (xml["resize"].FirstChild.Value == "crop") a = resize_type.crop;
                        else if (xml["resize"].FirstChild.Value == "fit") a = resize_type.fit;
                        else
                            return null;
                        return new Size(a, h, w);
                    }
                        )
                        );
                }

                public readonly resize_type resize;
                public readonly int h;
                public readonly int w;
            }

            public Sizes(Size thumb, Size large, Size medium, Size small)
            {
                this.thumb = thumb;
                this.large = large;
                this.medium = medium;
                this.small = small;
            }

            /// <summary>
            /// All four variants must parse before fromXml keeps a photo.
            /// </summary>
            public readonly Size thumb;
            public readonly Size large;
            public readonly Size medium;
            public readonly Size small;
        }

        /// <summary>
        /// Rejects null for each reference argument with ArgumentNullException; Entities.fromXml
        /// catches that as an ArgumentException and drops every entity of the node. id, type and
        /// sizes are value types and need no check.
        /// </summary>
        public EntityMedia(long id, media_type type, IndiciesEntity<Uri> url, Uri media_url, Uri media_url_https, Uri expanded_url, string display_url, Sizes sizes)
        {
            if (url == null) throw new ArgumentNullException("url");
            if (media_url == null) throw new ArgumentNullException("media_url");
            if (media_url_https == null) throw new ArgumentNullException("media_url_https");
            if (expanded_url == null) throw new ArgumentNullException("expanded_url");
            if (display_url == null) throw new ArgumentNullException("display_url");
            this.id = id;
            this.type = type;
            this.url = url;
            this.media_url = media_url;
            this.media_url_https = media_url_https;
            this.expanded_url = expanded_url;
            this.display_url = display_url;
            this.sizes = sizes;
        }

        /// <summary>
        /// The span comes from url, the indexed link, not from media_url.
        /// </summary>
        public int begin_offset { get { return url.begin_offset; } }
        public int end_offset { get { return url.end_offset; } }


        public readonly media_type type;
        public readonly long id;
        public readonly IndiciesEntity<Uri> url;
        public readonly Uri media_url;
        public readonly Uri media_url_https;
        public readonly Uri expanded_url;
        public readonly string display_url;
        public readonly Sizes sizes;

        /// <summary>
        /// Rebuilds through the constructor, so the null checks run again; only the span of url
        /// changes.
        /// </summary>
        public EntityMedia WithBound(IBoundCore<int> b)
        {
            return new EntityMedia(this.id, this.type, this.url.WithBound(b), this.media_url, this.media_url_https, this.expanded_url, this.display_url, this.sizes);
        }
    }

    public class EntityHashtag : IBound<int, EntityHashtag>
    {
        /// <summary>
        /// Wraps text and span into an IndiciesEntity itself, so callers pass raw offsets rather
        /// than the prebuilt wrapper that EntityMention takes.
        /// </summary>
        public EntityHashtag(string text, int begin, int end)
        {
            if (text == null) throw new ArgumentNullException("hashtag.text");
            this.text = new IndiciesEntity<string>(text, begin, end);
        }

        public int begin_offset { get { return text.begin_offset; } }
        public int end_offset { get { return text.end_offset; } }

        public readonly IndiciesEntity<string> text;

        public EntityHashtag WithBound(IBoundCore<int> b)
        {
            // Goes back through the constructor with the stored text, which still passes the null
            // check.
            return new EntityHashtag(this.text.entity, b.begin_offset, b.end_offset);
        }
    }

    public class EntityMention : IBound<int, EntityMention>
    {
        /// <summary>
        /// screen_name carries the span; name and screen_name must be non-null, and user_id has no
        /// range check.
        /// </summary>
        public EntityMention(IndiciesEntity<string> screen_name, long user_id, string name)
        {
            if (screen_name == null) throw new ArgumentNullException("screen_name");
            if (name == null) throw new ArgumentNullException("name");
            this.screen_name = screen_name;
            this.user_id = user_id;
            this.name = name;
        }

        public readonly IndiciesEntity<string> screen_name;
        public readonly string name;
        public readonly long user_id;

        public int begin_offset { get { return screen_name.begin_offset; } }
        public int end_offset { get { return screen_name.end_offset; } }

        public EntityMention WithBound(IBoundCore<int> b)
        {
            return new EntityMention(this.screen_name.WithBound(b), this.user_id, this.name);
        }
    }

    /// <summary>
    /// Keeps the four lists by reference as passed; fromXml supplies them in the order mentions,
    /// urls, hashtags, medias.
    /// </summary>
    public class Entities
    {
        public readonly List<EntityMention> mentions;
        public readonly List<EntityUrl> urls;
        public readonly List<EntityHashtag> hashtags;
        public readonly List<EntityMedia> medias;

        public Entities(List<EntityMention> mentions, List<EntityUrl> urls, List<EntityHashtag> hashtags, List<EntityMedia> medias)
        {
            this.mentions = mentions;
            this.urls = urls;
            this.hashtags = hashtags;
            this.medias = medias;
        }

        /// <summary>
        /// Returns null instead of throwing when s is null, empty, out of range or not an integer;
        /// for example, "42" gives 42 and "4.2" gives null.
        /// </summary>
        public static long? parse_int64(string s)
        {
            long ans;
            return long.TryParse(s, out ans) ? ans : (long?)null;

        }

        /// <summary>
        /// Works like parse_int64 but for int, so a value above int.MaxValue, such as "3000000000",
        /// gives null rather than wrapping.
        /// </summary>
        public static int? parse_int(string s)
        {
            int ans;
            return int.TryParse(s, out ans) ? ans : (int ?)null;
        }

        /// <summary>
        /// Returns null for a null node and when an ArgumentException escapes any entry; otherwise
        /// returns four lists, each in document order and empty for a missing section.
        /// </summary>
        public static Entities fromXml(XmlNode node)
        {
            if (node == null)
                return null;
            // Declared once and reassigned on each loop iteration; each closure runs at once
            // inside its own iteration, so it always reads the current element.
            Func<int, Unit> on_mention;
            Func<int, Unit> on_url;
            Func<int, Unit> on_hashtags;
            Func<int, Unit> on_medias;

            // Filled by the closures as entries parse; an entry whose numeric parse fails never
            // reaches Add.
            List<EntityMention> ms = new List<EntityMention>();
            List<EntityUrl> urls = new List<EntityUrl>();
            List<EntityHashtag> tags = new List<EntityHashtag>();
            List<EntityMedia> medias = new List<EntityMedia>();
            
            try
            {
                // if it's null, it has no user_mentions in the received xml.
                if (node["user_mentions"] != null) {
                    // For a mention, start, end and id must all parse before screen_name and name
                    // are read; for example, start "3", end "10" and id "12" add a mention
                    // spanning 3–10 for user 12.
                    foreach (XmlNode user_mention in node["user_mentions"].ChildNodes) {
                        int? start = parse_int(user_mention.Attributes["start"].Value);
                        on_mention = (int begin_offset) => {
                            return MaybeM.bind(parse_int(user_mention.Attributes["end"].Value),
                                (int end_offset) => {
                                    return MaybeM.bind(parse_int64(user_mention["id"].FirstChild.Value),
                                        (long id) => {
                                            ms.Add(
                                            new EntityMention(
                                                new IndiciesEntity<string>(user_mention["screen_name"].FirstChild.Value, begin_offset, end_offset),
                                                id,
                                                user_mention["name"].FirstChild.Value));
                                            return Unit.u;
                                        });
                                });
                        };
                        // The bind result is discarded; the call serves only to run on_mention
                        // when start parsed.
                        MaybeM.bind(start, on_mention);
                    }
                }
                if (node["urls"]!=null){
                    // Enumerating the element directly visits its child nodes, the same as the
                    // ChildNodes loops.
                    foreach (XmlNode url in node["urls"])
                    {
                        int? start = parse_int(url.Attributes["start"].Value);
                        on_url = (int begin_offset) =>
                        {
                            return MaybeM.bind(parse_int(url.Attributes["end"].Value),
                                (int end_offset) => 
                                {
                                    // Binding on the element lookups skips a url entry whose
                                    // expanded_url or display_url element is absent.
                                    return MaybeM.bind(url["expanded_url"],
                                        (XmlElement expanded_url)=>
                                    {
                                        return MaybeM.bind(url["display_url"],
                                            (XmlElement display_url) =>{
                                                // The url element is required here, unlike the two
                                                // elements bound above.
                                                urls.Add(
                                                    new EntityUrl(
                                                        new IndiciesEntity<Uri>(new Uri(url["url"].FirstChild.Value), begin_offset, end_offset),
                                                        new Uri(expanded_url.FirstChild.Value),
                                                        display_url.FirstChild.Value
                                                    )
                                                );
                                                return Unit.u;
                                        });
                                    });
                            });
                        };
                        MaybeM.bind(start, on_url);
                    }
                }
                // Hashtag entries read only start, end and text; EntityHashtag builds its own span
                // wrapper from them.
                if (node["hashtags"]!=null)
                {
                    foreach (XmlNode hashtag in node["hashtags"].ChildNodes)
                    {
                        int? start = parse_int(hashtag.Attributes["start"].Value);
                        on_hashtags = (int begin_offset) =>
                        {
                            return MaybeM.bind(parse_int(hashtag.Attributes["end"].Value),
                                (int end_offset) =>
                                {
                                    tags.Add(
                                        new EntityHashtag(
                                            hashtag["text"].FirstChild.Value,
                                            begin_offset, 
                                            end_offset
                                            )
                                        );
                                    return Unit.u;
                                });
                        };
                        MaybeM.bind(start, on_hashtags);
                    }
                }
                // Media entries need start, end and id to parse before their type is checked.
                if (node["media"]!=null)
                {
                    foreach (XmlNode x in node["media"])
                    {
                        int? start = parse_int(x.Attributes["start"].Value);
                        on_medias = (int begin_offset) =>
                        {
                            return MaybeM.bind(parse_int(x.Attributes["end"].Value),
                                (int end_offset) =>
                                {
                                    return MaybeM.bind(parse_int64(x["id"].FirstChild.Value),
                                        (long id) =>
                                        {
                                            // Only photo entries are kept; other types parse their
                                            // id and are then dropped without notice. A photo with a
                                            // size that does not parse is skipped like a bad id.
                                            if (x["type"].FirstChild.Value == "photo")
                                                MaybeM.bind<EntityMedia.Sizes.Size, Unit>(EntityMedia.Sizes.Size.fromXml(x["sizes"]["thumb"]), (EntityMedia.Sizes.Size thumb) =>
                                                MaybeM.bind<EntityMedia.Sizes.Size, Unit>(EntityMedia.Sizes.Size.fromXml(x["sizes"]["large"]), (EntityMedia.Sizes.Size large) =>
                                                MaybeM.bind<EntityMedia.Sizes.Size, Unit>(EntityMedia.Sizes.Size.fromXml(x["sizes"]["medium"]), (EntityMedia.Sizes.Size medium) =>
                                                MaybeM.bind<EntityMedia.Sizes.Size, Unit>(EntityMedia.Sizes.Size.fromXml(x["sizes"]["small"]), (EntityMedia.Sizes.Size small) =>
                                                {
                                                // The url, media_url, media_url_https, expanded_url
                                                // and display_url elements are read directly, and
                                                // the constructor rejects a null with
                                                // ArgumentNullException.
                                                medias.Add(
                                                    new EntityMedia(
                                                        id,
                                                        EntityMedia.media_type.photo,
                                                        new IndiciesEntity<Uri>(new Uri(x["url"].FirstChild.Value), begin_offset, end_offset),
                                                        new Uri(x["media_url"].FirstChild.Value),
                                                        new Uri(x["media_url_https"].FirstChild.Value),
                                                        new Uri(x["expanded_url"].FirstChild.Value),
                                                        x["display_url"].FirstChild.Value,
                                                        new EntityMedia.Sizes(thumb, large, medium, small)
                                                        )
                                                    );
                                                return Unit.u;
                                                }))));
                                            // Returned for both kept and dropped entries, so the
                                            // outer chain cannot tell them apart; the result is
                                            // discarded anyway.
                                            return Unit.u;
                                        });
                                });
                        };
                        MaybeM.bind(start, on_medias);
                    }
                }
            }
            catch (ArgumentException e)
            {
                // One bad entry discards every entity gathered so far, and the user sees only the
                // exception message.
                System.Windows.MessageBox.Show(e.Message);
                return null;
            }
            return new Entities(ms, urls, tags, medias);
        }
    }
}
