using System;
using Xml;

namespace Bundles {
    /// <summary>
    /// Per-bundle entry. Subclasses extend Reset, ToXmlNode and FromXmlNode to add their own
    /// fields.
    /// </summary>
    public class BundleConfigValue {
        internal const string BundleNodeName = "b"; // Element names can't start with a number, so we're prepending with a character 

        // XML element/attribute names
        private const string SubtypeAttrName = "t";
        private const string InnerKeyAttrName = "k";
        private const string VersionAttrName = "v";
        private const string SubdirectoryAttrName = "d";
        private const string NumKilobytesAttrName = "kbs";

        public string SubdirectoryName;
        public int Version;
        public float NumKilobytes;

        public BundleConfigValue() {
            SubdirectoryName = null;
            Version = 0;
            NumKilobytes = 0f;
        }

        protected virtual void Reset() {
            SubdirectoryName = null;
            Version = 0;
            NumKilobytes = 0f;
        }

        /// <summary>
        /// Formats into XML node. 
        /// </summary>
        /// <param name="key">Bundle key; its subtype and inner key are written as attributes.</param>
        /// <returns></returns>
        public virtual XMLNode ToXmlNode(BundleKey key) {
            // NumKilobytes is neither written here nor read in FromXmlNode, so it is 0 after a
            // round trip.
            var thisNode = new XMLNode(BundleNodeName);

	        // add key
            if (key != null && string.IsNullOrEmpty(key.Subtype) == false) thisNode.SetAttribute(SubtypeAttrName, key.Subtype);
            // A null key writes "?", so the inner key attribute is always present.
            thisNode.SetAttribute(InnerKeyAttrName, key == null ? "?" : key.InnerKey);
            
            // add version
            thisNode.SetAttribute(VersionAttrName, Version.ToString());

            // add subdirectory name if it exists
            if (string.IsNullOrEmpty(SubdirectoryName) == false) thisNode.SetAttribute(SubdirectoryAttrName, SubdirectoryName);

            return thisNode;
        }

        /// <summary>
        /// Fields are reset first, so a null node returns a null key with every field at its
        /// default. The type is not stored on the node and is taken from the enclosing section.
        /// </summary>
        public virtual BundleKey FromXmlNode(XMLNode node, BundleType type) {
            Reset();

            if (node == null) return null;

            SubdirectoryName = node.GetAttribute(SubdirectoryAttrName);
            Version = node.GetInteger(VersionAttrName).Value;

            string subtype = node.GetAttribute(SubtypeAttrName);
            string innerKey = node.GetAttribute(InnerKeyAttrName);

            return new BundleKey(type, innerKey, subtype);
        }
    }
}
