/*
 * Holds one direct message with its sender, recipient and entities. fromXml builds it from an XML
 * node, and messages compare equal when their numeric ids match.
 */
using System;
using System.Xml;

namespace ScomberWPF.twitter {
    using Prelude;
    public class DirectMessage {
        public long id              { get; private set; }
        public DateTime created_at  { get; private set; }
        public string text          { get; private set; }
        public user sender          { get; private set; }
        public user recipient       { get; private set; }
        public Entities entity {get; private set; }

        /// <summary>
        /// Pairs the text with its entities so that a single binding receives both.
        /// </summary>
        public Tuple<string, Entities> rich_text { get { return Tuple.Create(text, entity); } }

        public DirectMessage(long id, DateTime created_at, string text, user sender, user recipient, Entities entity) {
            this.id = id;
            this.created_at = created_at;
            this.text = text;
            this.sender = sender;
            this.recipient = recipient;
            this.entity = entity;
        }
        public static DirectMessage fromXml(XmlNode node) {
            if(node == null)
                throw new ArgumentNullException("node");

            // The id and the creation time are chained through bind, and the message itself is
            // only built inside the innermost lambda. Text, sender, recipient and entities are
            // read directly from their child elements.
            return 
                Parse.int64_parse(node["id"].FirstChild.Value).bind(
                id =>
                    Twitter.parse_created_at(node["created_at"].FirstChild.Value).bind(
                    created_at => new DirectMessage(id, created_at, node["text"].FirstChild.Value,
                        new user(node["sender"]),
                        new user(node["recipient"]),
                        Entities.fromXml(node["entities"])
                        )
                ));
        }
        /// <summary>
        /// The reference check comes first, so two nulls compare equal. The casts to object keep
        /// the null tests from calling this operator again.
        /// </summary>
        public static bool operator == (DirectMessage lhs, DirectMessage rhs) {
            if(object.ReferenceEquals(lhs, rhs)) return true;
            if((object)lhs == null || (object)rhs == null) return false;
            return lhs.id == rhs.id;
       }

       public static bool operator != (DirectMessage lhs, DirectMessage rhs) {
            return !(lhs == rhs);
       }

       /// <summary>
       /// Delegates to the id-based operator, so a null argument gives false unless this comparison
       /// is reached through a null reference.
       /// </summary>
       public bool Equals(DirectMessage dm) { return this == dm; }
    }
}
