// Stand-in for the marketplace web service: a read-only OData (V1/V2) service in Atom over the
// entities of data/marketplace.xml. Mono can't host DataService<T>, so the queries that the client
// sends are evaluated here: key segments, navigations, $filter, $orderby, $skip, $top and $expand.
namespace StandInServer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Linq;

    public class Marketplace
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace D = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        private static readonly XNamespace M = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";

        // Entity set: its type and key property.
        private static readonly Dictionary<string, string[]> Sets = new Dictionary<string, string[]>
        {
            { "Contents", new[] { "Content", "Id" } },
            { "ContentGroups", new[] { "ContentGroup", "Id" } },
            { "ContentTypes", new[] { "ContentType", "Name" } },
            { "ContentVersions", new[] { "ContentVersion", "Id" } },
            { "Dependencies", new[] { "Dependency", "Id" } },
            { "SpotlightPublications", new[] { "SpotlightPublication", "Id" } },
            { "Tags", new[] { "Tag", "Id" } },
            { "Technologies", new[] { "Technology", "Name" } },
        };

        // Navigation "Type.Name": its target set, and whether it holds many. In the data file a
        // navigation is an attribute with the target's key, or keys separated by commas.
        private static readonly Dictionary<string, Tuple<string, bool>> Navigations = new Dictionary<string, Tuple<string, bool>>
        {
            { "Content.ContentType", Tuple.Create("ContentTypes", false) },
            { "Content.LatestVersion", Tuple.Create("ContentVersions", false) },
            { "ContentVersion.Content", Tuple.Create("Contents", false) },
            { "ContentVersion.Dependencies", Tuple.Create("Dependencies", true) },
            { "ContentGroup.Contents", Tuple.Create("Contents", true) },
            { "ContentType.Contents", Tuple.Create("Contents", true) },
            { "Technology.Contents", Tuple.Create("Contents", true) },
        };

        private static readonly Dictionary<string, string> PropertyTypes = new Dictionary<string, string>
        {
            { "DownloadSize", "Edm.Int64" },
            { "PackageSize", "Edm.Int64" },
            { "PublishedDate", "Edm.Int64" },
            { "Optional", "Edm.Boolean" },
            { "EnableSkip", "Edm.Boolean" },
        };

        private readonly Dictionary<string, List<XElement>> entities = new Dictionary<string, List<XElement>>();

        public Marketplace(string dataFile)
        {
            foreach (var set in Sets.Keys)
            {
                this.entities[set] = new List<XElement>();
            }

            foreach (var setElement in XDocument.Load(dataFile).Root.Elements())
            {
                this.entities[setElement.Name.LocalName].AddRange(setElement.Elements());
            }
        }

        /// <summary>
        /// Answers one request: path is what follows the service root, unescaped; baseUri is the
        /// service root; root is the server's prefix, against which "~/" values are resolved.
        /// Returns the status code and the Atom or error document.
        /// </summary>
        public Tuple<int, XDocument> Answer(string path, IDictionary<string, string> options, string baseUri, string root)
        {
            try
            {
                string set = null;
                string type = null;
                IEnumerable<XElement> items = null;
                XElement single = null;
                string selfPath = string.Empty;
                foreach (var segment in SplitPath(path))
                {
                    int paren = segment.IndexOf('(');
                    string name = paren < 0 ? segment : segment.Substring(0, paren);
                    string key = paren < 0 ? null : ParseKey(segment.Substring(paren + 1, segment.Length - paren - 2));
                    Tuple<string, bool> navigation = null;
                    if (set == null)
                    {
                        if (!Sets.ContainsKey(name)) return NotFound("Resource not found for the segment '" + name + "'.");
                        set = name;
                        items = this.entities[set];
                    }
                    else if (single != null && Navigations.TryGetValue(type + "." + name, out navigation))
                    {
                        set = navigation.Item1;
                        items = this.Navigate(single, name);
                    }
                    else
                    {
                        return NotFound("Resource not found for the segment '" + name + "'.");
                    }

                    type = Sets[set][0];
                    single = null;
                    selfPath += (selfPath.Length > 0 ? "/" : string.Empty) + segment;
                    if (key != null || (navigation != null && !navigation.Item2))
                    {
                        single = items.FirstOrDefault(e => key == null || (string)e.Attribute(Sets[set][1]) == key);
                        if (single == null) return NotFound("Resource not found for the segment '" + segment + "'.");
                    }
                }

                if (set == null) return NotFound("Resource not found.");

                var writer = new Writer(this, baseUri, root);
                var expand = ParseExpand(Option(options, "$expand"));
                if (single != null)
                {
                    return Root(writer.Entry(single, set, expand), baseUri);
                }

                string filterText = Option(options, "$filter");
                if (filterText != null)
                {
                    var filter = new FilterParser(this, filterText).Parse();
                    items = items.Where(e => filter(e) as bool? == true);
                }

                string orderby = Option(options, "$orderby");
                if (orderby != null)
                {
                    IOrderedEnumerable<XElement> ordered = null;
                    foreach (var part in orderby.Split(','))
                    {
                        var words = part.Trim().Split(' ');
                        bool descending = words.Length > 1 && words[1] == "desc";
                        Func<XElement, object> keySelector = e => this.Evaluate(e, words[0]);
                        ordered = ordered == null
                            ? (descending ? items.OrderByDescending(keySelector, ValueComparer.Instance) : items.OrderBy(keySelector, ValueComparer.Instance))
                            : (descending ? ordered.ThenByDescending(keySelector, ValueComparer.Instance) : ordered.ThenBy(keySelector, ValueComparer.Instance));
                    }

                    items = ordered;
                }

                string skip = Option(options, "$skip");
                if (skip != null) items = items.Skip(int.Parse(skip, CultureInfo.InvariantCulture));
                string top = Option(options, "$top");
                if (top != null) items = items.Take(int.Parse(top, CultureInfo.InvariantCulture));

                return Root(writer.Feed(items.ToList(), set, selfPath, expand), baseUri);
            }
            catch (FormatException e)
            {
                return Error(400, e.Message);
            }
        }

        /// <summary>
        /// The entities that a navigation of the given entity points at.
        /// </summary>
        internal IEnumerable<XElement> Navigate(XElement entity, string navigation)
        {
            var target = Navigations[entity.Name.LocalName + "." + navigation].Item1;
            var keys = ((string)entity.Attribute(navigation) ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            return keys.Select(k => this.entities[target].FirstOrDefault(e => (string)e.Attribute(Sets[target][1]) == k.Trim())).Where(e => e != null).ToList();
        }

        /// <summary>
        /// The value of a property path such as LatestVersion/PublishedDate: a string, a double, a
        /// bool, or null where a step is missing.
        /// </summary>
        internal object Evaluate(XElement entity, string path)
        {
            var steps = path.Split('/');
            for (int i = 0; i < steps.Length - 1; i++)
            {
                if (entity == null) return null;
                if (!Navigations.ContainsKey(entity.Name.LocalName + "." + steps[i])) throw new FormatException("Unknown navigation '" + steps[i] + "'.");

                entity = this.Navigate(entity, steps[i]).FirstOrDefault();
            }

            if (entity == null) return null;
            var attribute = entity.Attribute(steps[steps.Length - 1]);
            if (attribute == null) return null;
            string edmType;
            PropertyTypes.TryGetValue(steps[steps.Length - 1], out edmType);
            // Edm.Int64 values are compared and ordered here as doubles, so values above 2^53 can
            // lose precision and compare equal. In OData, Int64 values compare exactly.
            if (edmType == "Edm.Int64") return double.Parse(attribute.Value, CultureInfo.InvariantCulture);
            if (edmType == "Edm.Boolean") return bool.Parse(attribute.Value);
            return attribute.Value;
        }

        private static IEnumerable<string> SplitPath(string path)
        {
            // Slashes inside a quoted key don't split.
            var segments = new List<string>();
            int start = 0;
            bool quoted = false;
            for (int i = 0; i <= path.Length; i++)
            {
                if (i < path.Length && path[i] == '\'') quoted = !quoted;
                if (i == path.Length || (path[i] == '/' && !quoted))
                {
                    if (i > start) segments.Add(path.Substring(start, i - start));
                    start = i + 1;
                }
            }

            return segments;
        }

        private static string ParseKey(string text)
        {
            if (text.Length == 0) return null;
            if (text.Length < 2 || text[0] != '\'' || text[text.Length - 1] != '\'') throw new FormatException("Bad key '" + text + "'.");
            return text.Substring(1, text.Length - 2).Replace("''", "'");
        }

        private static Dictionary<string, object> ParseExpand(string expand)
        {
            var tree = new Dictionary<string, object>();
            foreach (var path in (expand ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var node = tree;
                foreach (var step in path.Trim().Split('/'))
                {
                    if (!node.ContainsKey(step)) node[step] = new Dictionary<string, object>();
                    node = (Dictionary<string, object>)node[step];
                }
            }

            return tree;
        }

        private static string Option(IDictionary<string, string> options, string name)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : null;
        }

        private static Tuple<int, XDocument> Root(XElement root, string baseUri)
        {
            root.Add(new XAttribute(XNamespace.Xml + "base", baseUri), new XAttribute(XNamespace.Xmlns + "d", D), new XAttribute(XNamespace.Xmlns + "m", M));
            return Tuple.Create(200, new XDocument(root));
        }

        private static Tuple<int, XDocument> NotFound(string message)
        {
            return Error(404, message);
        }

        private static Tuple<int, XDocument> Error(int status, string message)
        {
            return Tuple.Create(status, new XDocument(new XElement(M + "error", new XElement(M + "code"), new XElement(M + "message", message))));
        }

        /// <summary>
        /// Orders strings, numbers and bools, nulls first.
        /// </summary>
        internal class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
                if (x is string || y is string) return string.CompareOrdinal(x.ToString(), y.ToString());
                return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Writes entities as Atom entries and feeds, with the navigations that $expand names
        /// inline.
        /// </summary>
        private class Writer
        {
            private readonly Marketplace marketplace;
            private readonly string baseUri;
            private readonly Uri root;

            public Writer(Marketplace marketplace, string baseUri, string root)
            {
                this.marketplace = marketplace;
                this.baseUri = baseUri;
                this.root = new Uri(root);
            }

            public XElement Feed(IEnumerable<XElement> items, string set, string selfPath, Dictionary<string, object> expand)
            {
                return new XElement(
                    Atom + "feed",
                    new XElement(Atom + "title", new XAttribute("type", "text"), set),
                    new XElement(Atom + "id", this.baseUri + selfPath),
                    new XElement(Atom + "updated", DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture) + "Z"),
                    new XElement(Atom + "link", new XAttribute("rel", "self"), new XAttribute("title", set), new XAttribute("href", selfPath)),
                    items.Select(e => this.Entry(e, set, expand)));
            }

            public XElement Entry(XElement entity, string set, Dictionary<string, object> expand)
            {
                string type = entity.Name.LocalName;
                string self = set + "('" + Uri.EscapeDataString(((string)entity.Attribute(Sets[set][1])).Replace("'", "''")) + "')";
                var entry = new XElement(
                    Atom + "entry",
                    new XElement(Atom + "id", this.baseUri + self),
                    new XElement(Atom + "title", new XAttribute("type", "text")),
                    new XElement(Atom + "updated", DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture) + "Z"),
                    new XElement(Atom + "author", new XElement(Atom + "name")),
                    new XElement(Atom + "link", new XAttribute("rel", "edit"), new XAttribute("title", type), new XAttribute("href", self)));

                foreach (var navigation in Navigations.Where(n => n.Key.StartsWith(type + ".", StringComparison.Ordinal)))
                {
                    string name = navigation.Key.Substring(type.Length + 1);
                    bool many = navigation.Value.Item2;
                    var link = new XElement(
                        Atom + "link",
                        new XAttribute("rel", "http://schemas.microsoft.com/ado/2007/08/dataservices/related/" + name),
                        new XAttribute("type", "application/atom+xml;type=" + (many ? "feed" : "entry")),
                        new XAttribute("title", name),
                        new XAttribute("href", self + "/" + name));
                    if (expand.ContainsKey(name))
                    {
                        var targets = this.marketplace.Navigate(entity, name);
                        var inner = (Dictionary<string, object>)expand[name];
                        link.Add(new XElement(
                            M + "inline",
                            many
                                ? this.Feed(targets, navigation.Value.Item1, self + "/" + name, inner)
                                : targets.Select(t => this.Entry(t, navigation.Value.Item1, inner)).FirstOrDefault()));
                    }

                    entry.Add(link);
                }

                var properties = new XElement(M + "properties");
                foreach (var attribute in entity.Attributes().Where(a => !Navigations.ContainsKey(type + "." + a.Name.LocalName)))
                {
                    string edmType;
                    var property = new XElement(D + attribute.Name.LocalName, attribute.Value.StartsWith("~/", StringComparison.Ordinal) ? new Uri(this.root, attribute.Value.Substring(2)).ToString() : attribute.Value);
                    if (PropertyTypes.TryGetValue(attribute.Name.LocalName, out edmType)) property.Add(new XAttribute(M + "type", edmType));
                    properties.Add(property);
                }

                entry.Add(
                    new XElement(Atom + "category", new XAttribute("term", "ContentInstaller.V1.Model." + type), new XAttribute("scheme", "http://schemas.microsoft.com/ado/2007/08/dataservices/scheme")),
                    new XElement(Atom + "content", new XAttribute("type", "application/xml"), properties));
                return entry;
            }
        }
    }
}
