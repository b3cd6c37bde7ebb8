/*
 * Keeps an in-memory catalog of bundle entries grouped into sections by BundleType, and converts
 * it to and from XML. Lookups, adds and removals all go through TryGetBundleOrAdd, which creates
 * sections and entries on demand. A parallel keys list records every added key in the order it was
 * added. ToXml writes a config element with an optional path, one section element per type and one
 * child per entry. FromXml first clears all state, then rebuilds sections, entries and keys from
 * such text. Entries are created with new T(), so T needs a parameterless constructor.
 */
using System;
using System.Collections.Generic;
using Xml;

namespace Bundles {
    public class BaseBundleConfig<T> : IBundleConfigValueCollection where T : BundleConfigValue, new() {
        // XML element/attribute names
        private const string ConfigNodeName = "config";
        private const string PathAttrName = "path";
        private const string SectionNodeName = "section";
        private const string TypeAttrName = "type";
        private const string SubdirectoryAttrName = "d";


        /// <summary>
        /// Sorted by BundleType, so ToXml emits sections in enum order; each section owns its
        /// entries and an optional subdirectory name.
        /// </summary>
        private readonly SortedDictionary<BundleType,BundleSection> Sections;
        /// <summary>
        /// Mirrors every key added to any section, in the order added, and backs Keys and NumKeys;
        /// it must change together with the section dictionaries.
        /// </summary>
        private List<BundleKey> keys;

        public BaseBundleConfig() {
            BasePath = null;
            Sections = new SortedDictionary<BundleType, BundleSection>();
            keys = new List<BundleKey>();
        }

        public BaseBundleConfig(string basePath) : this() {
            BasePath = basePath;
        }

        public string BasePath { get; private set; }

        /// <summary>
        /// Called only by FromXml, so loading replaces earlier contents rather than merging with
        /// them.
        /// </summary>
        private void Reset() {
            BasePath = null;
            Sections.Clear();
            keys.Clear();
        }

        /// <summary>
        /// With shouldAdd false this is a plain lookup that returns null for a missing key. With
        /// true it creates the type's section (without a subdirectory) and a default T as needed,
        /// and sets wasAdded only when a new entry was made. A null key returns default either way.
        /// </summary>
        public T TryGetBundleOrAdd(BundleKey key, bool shouldAdd, out bool wasAdded) {
            wasAdded = false;
            if (key == null) return default(T);

            BundleSection section;
            if (!Sections.TryGetValue(key.Type, out section)) {
                if (!shouldAdd) return default(T);

                // Add section
                section = new BundleSection(null);
                Sections.Add(key.Type, section);
            }

            T value;
            if (!section.Bundles.TryGetValue(key, out value))
            {
                if (!shouldAdd) return default(T);

                // Add value
                value = new T();
                section.Bundles.Add(key, value);
                keys.Add(key);
                wasAdded = true;
            }
            return value;
        }

        /// <summary>
        /// Looks the entry up through TryGetBundleOrAdd without adding, then removes it from its
        /// section and from keys; a section left empty stays in Sections.
        /// </summary>
        public T TryRemove(BundleKey key) {
            if (key == null) return default(T);

            bool wasAdded;
            T bundle = TryGetBundleOrAdd(key, false, out wasAdded);
            if (bundle == null) return default(T);  // a bundle corresponding to the provided key was not found in this config

            // We have a valid bundle key. Remove from dictionary.
            BundleSection section;
            if (!Sections.TryGetValue(key.Type, out section)) return default(T);    // this should not happen

            if (!section.Bundles.Remove(key)) return default(T);
            keys.Remove(key);

            return bundle;
        }

        public string PartialPathToBundle(BundleKey key) {
            if (key == null) return null;

            BundleSection section;
            if (!Sections.TryGetValue(key.Type, out section)) return null;

            T value;
            if (!section.Bundles.TryGetValue(key, out value)) return null;

            // No separators are inserted and null parts format as empty, e.g. section subdirectory
            // "a/", entry subdirectory "b/" and a key printing as "X-k" give "a/b/X-k".
            return string.Format("{0}{1}{2}", section.SubdirectoryName, value.SubdirectoryName, key);
        }

        public string ToXml(bool nicelyFormatted) {
            var configBuilder = new XMLNode(ConfigNodeName);
            
            // append path, if it exists
            if (string.IsNullOrEmpty(BasePath) == false) configBuilder.SetAttribute(PathAttrName, BasePath);

            foreach (KeyValuePair<BundleType,BundleSection> sectionPair in Sections) {
                var sectionBuilder = new XMLNode(SectionNodeName);
                // The type is written abbreviated; FromXml turns it back with
                // UnabbreviateBundleType.
                sectionBuilder.SetAttribute(TypeAttrName, BundleUtility.AbbreviateBundleType(sectionPair.Key));

                // only append subdirectory name if it exists
                if (string.IsNullOrEmpty(sectionPair.Value.SubdirectoryName) == false) sectionBuilder.SetAttribute(SubdirectoryAttrName, sectionPair.Value.SubdirectoryName);

                foreach (KeyValuePair<BundleKey,T> valuePair in sectionPair.Value.Bundles) {
                    // Entries come out in BundleKeyComparer order, by subtype and then inner key.
                    sectionBuilder.AddNode(valuePair.Value.ToXmlNode(valuePair.Key));
                }

                configBuilder.AddNode(sectionBuilder);
            }

            return configBuilder.ToString(nicelyFormatted);
        }

        public void FromXml(string xml) {
            Reset(); // Reset to defaults

            // Null or empty input leaves the config cleared, with a null BasePath.
            if (string.IsNullOrEmpty(xml)) return;

            try {
                var config = XMLNodeHandler.convert(xml);
                if (config == null) return;

                BasePath = config.GetAttribute(PathAttrName);

                IEnumerable<XMLNode> sections = config.GetNodesOfType(SectionNodeName);
                foreach (XMLNode section in sections) {
                    BundleType sectionType = BundleUtility.UnabbreviateBundleType(section.GetAttribute(TypeAttrName));
                    string subdirectory = section.GetAttribute(SubdirectoryAttrName);

                    BundleSection bundleSection = new BundleSection(subdirectory);

                    IEnumerable<XMLNode> bundleValues = section.GetNodesOfType(BundleConfigValue.BundleNodeName);
                    foreach (XMLNode bundleNode in bundleValues) {
                        T bundleValue = new T();
                        var bundleValueKey = bundleValue.FromXmlNode(bundleNode, sectionType);

                        // A duplicate is only logged here; the Add below then throws, and the
                        // catch logs that and stops reading the rest of the XML.
                        if (bundleSection.Bundles.ContainsKey(bundleValueKey)) UnityEngine.Debug.LogError("Duplicate entry/: " + bundleValueKey + " check xml.");

                        bundleSection.Bundles.Add(bundleValueKey, bundleValue);
                        keys.Add(bundleValueKey);
                    }

                    // A second section of the same type also makes Add throw, which ends in the
                    // same catch.
                    Sections.Add(sectionType, bundleSection);
                }
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }

        private class BundleSection {
            public readonly string SubdirectoryName;
            public readonly SortedDictionary<BundleKey, T> Bundles;
            public  class BundleKeyComparer : IComparer<BundleKey>
            {
                /// <summary>
                /// Orders ordinally by Subtype, then by InnerKey, with null sorting before any
                /// string. Type is ignored, which works because a section only receives keys of its
                /// own type. Two keys that compare equal here count as the same entry.
                /// </summary>
                public int Compare(BundleKey a, BundleKey b)
                {
                    int subTypeComparison = string.Compare(a.Subtype, b.Subtype, StringComparison.Ordinal);
                    if (subTypeComparison != 0)
                        return subTypeComparison;
                    
                    return string.Compare(a.InnerKey, b.InnerKey,StringComparison.Ordinal);
                }
            }
            public BundleSection(string subdirectoryName = null) {
                SubdirectoryName = subdirectoryName;
                Bundles = new SortedDictionary<BundleKey, T>(new BundleKeyComparer());
            }
        }

        /// <summary>
        /// Returns the live list, so callers see later adds and removals.
        /// </summary>
        public IEnumerable<BundleKey> Keys { get { return keys; } }
        public int NumKeys { get { return keys.Count; } }
    }
}
