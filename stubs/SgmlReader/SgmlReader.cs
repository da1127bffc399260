// Stand-in for SgmlReader (Sgml.SgmlReader), which NuGet does not serve here: an XmlReader over the
// HTML given as InputStream, read as well-formed XML. HtmlAgilityPack does the HTML-to-XML work.
using System.IO;
using System.Xml;
using HtmlAgilityPack;

namespace Sgml
{
    public class SgmlReader : XmlReader
    {
        XmlReader xml;

        public TextReader InputStream { get; set; }

        /// <summary>
        /// The HTML is read once, at the first call that needs it.
        /// </summary>
        XmlReader Xml
        {
            get
            {
                if (xml == null)
                {
                    var html = new HtmlDocument { OptionOutputAsXml = true };
                    html.Load(InputStream);
                    var text = new StringWriter();
                    html.Save(text);
                    // The whole input is read and turned into XML before the first node comes
                    // back, whereas Sgml.SgmlReader parses its TextReader as Read advances.
                    xml = Create(new StringReader(text.ToString()));
                }
                return xml;
            }
        }

        public override int AttributeCount { get { return Xml.AttributeCount; } }
        public override string BaseURI { get { return Xml.BaseURI; } }
        public override int Depth { get { return Xml.Depth; } }
        public override bool EOF { get { return Xml.EOF; } }
        public override bool IsEmptyElement { get { return Xml.IsEmptyElement; } }
        public override string LocalName { get { return Xml.LocalName; } }
        public override string NamespaceURI { get { return Xml.NamespaceURI; } }
        public override XmlNameTable NameTable { get { return Xml.NameTable; } }
        public override XmlNodeType NodeType { get { return Xml.NodeType; } }
        public override string Prefix { get { return Xml.Prefix; } }
        public override ReadState ReadState { get { return Xml.ReadState; } }
        public override string Value { get { return Xml.Value; } }

        public override string GetAttribute(int i) { return Xml.GetAttribute(i); }
        public override string GetAttribute(string name) { return Xml.GetAttribute(name); }
        public override string GetAttribute(string name, string namespaceURI) { return Xml.GetAttribute(name, namespaceURI); }
        public override string LookupNamespace(string prefix) { return Xml.LookupNamespace(prefix); }
        public override bool MoveToAttribute(string name) { return Xml.MoveToAttribute(name); }
        public override bool MoveToAttribute(string name, string ns) { return Xml.MoveToAttribute(name, ns); }
        public override bool MoveToElement() { return Xml.MoveToElement(); }
        public override bool MoveToFirstAttribute() { return Xml.MoveToFirstAttribute(); }
        public override bool MoveToNextAttribute() { return Xml.MoveToNextAttribute(); }
        public override bool Read() { return Xml.Read(); }
        public override bool ReadAttributeValue() { return Xml.ReadAttributeValue(); }
        public override void ResolveEntity() { Xml.ResolveEntity(); }
    }
}
