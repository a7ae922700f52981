/*
 * Loads keyed strings from an XML file once and answers lookups from an in-memory dictionary. Each
 * entry keeps its text and whether it has a voice attribute. Get throws on an unknown key, while
 * TryGet and HasVoice fall back to an empty string or false. A null or empty key never reaches the
 * dictionary.
 */
using System.Collections.Generic;
using System.Xml;

namespace TelnoVel.Lotus
{
    public class StringTable
    {
        private struct Entry
        {
            public string value;
            public bool   voice;
        }

        private Dictionary<string, Entry> _dict = new Dictionary<string, Entry>();

        public StringTable(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the load does not fetch external DTDs or entities.
            doc.XmlResolver = null;

            doc.Load(filename);

            // The path is relative to the document, so the root element must be Lotus.
            XmlNodeList sl = doc.SelectNodes("Lotus/StringTable/String");

            foreach (XmlNode n in sl)
            {
                XmlAttribute ka = n.Attributes["key"];
                if (ka == null)
                {
                    throw new System.Exception("Stringtable entry does not contain key");
                }

                // Only the attribute's presence counts: voice="false" still marks the entry as
                // voiced.
                XmlAttribute va = n.Attributes["voice"];

                Entry entry = new Entry();
                entry.value = n.InnerText;
                entry.voice = (va != null);
                // A repeated key replaces the earlier entry without an error.
                this._dict[ka.Value] = entry;
            }
        }

        public string Get(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            // Unlike TryGet, a missing key throws KeyNotFoundException from the dictionary.
            return this._dict[key].value;
        }

        public string TryGet(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            Entry e;

            if (this._dict.TryGetValue(key, out e))
            {
                return e.value;
            }
            else
            {
                return string.Empty;
            }
        }

        public bool HasVoice(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            Entry e;

            if (this._dict.TryGetValue(key, out e))
            {
                return e.voice;
            }
            else
            {
                return false;
            }
        }
    }
}
