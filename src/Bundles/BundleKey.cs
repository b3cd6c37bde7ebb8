/*
 * Identifies a bundle by type, optional subtype and inner key, with equality based on all three
 * fields. ToString leaves out a missing subtype and is used in paths and logs.
 * ToSerializableString always writes three dash-separated parts, so FromSerializableString can
 * split them back. The Unity-serialized fields are set only in the constructor.
 */
using System;
using UnityEngine;

namespace Bundles {
    [Serializable]
    public class BundleKey {
        [SerializeField]
        private BundleType type;

        [SerializeField]
        private string subtype;

        [SerializeField]
        private string innerKey;

        public BundleKey(BundleType type, string innerKey, string subtype = null) {
            this.type = type;
            this.subtype = subtype;
            this.innerKey = innerKey;
        }

        public BundleType Type {
            get { return type; }
        }

        public string Subtype {
            get { return subtype; }
        }

        public string InnerKey {
            get { return innerKey; }
        }

        public override string ToString() {
            if (string.IsNullOrEmpty(Subtype)) return string.Format("{0}-{1}", BundleUtility.AbbreviateBundleType(Type),InnerKey);
            
            return string.Format("{0}-{1}-{2}",BundleUtility.AbbreviateBundleType(Type), Subtype, InnerKey);
        }

        public string ToSerializableString() {

            return string.Format("{0}-{1}-{2}",
                BundleUtility.AbbreviateBundleType(Type),
                Subtype,
                InnerKey);
        }

        public static BundleKey CreateGenericBundleKey(string innerKey, string subtype = null) {
            return new BundleKey(BundleType.Generic, innerKey, subtype);
        }

        public static BundleKey FromSerializableString(string bundleString) {
            if (string.IsNullOrEmpty(bundleString)) return null;

            BundleKey key;

            // Splitting into at most three parts keeps dashes inside the inner key, e.g. "A-s-k-1"
            // yields "A", "s" and "k-1"; a dash inside the subtype would shift the parts. A null
            // subtype was written as empty, so it comes back as an empty string.
            string[] split = bundleString.Split(new []{'-'}, 3);
            // Fewer than three parts throws a plain Exception rather than returning null.
            if (split.Length != 3) throw new Exception();

            key = new BundleKey(BundleUtility.UnabbreviateBundleType(split[0]), split[2], split[1]);

            return key;
        }

        public override bool Equals(object obj) {
            // If parameter is null return false.
            if (obj == null) return false;

            BundleKey other = obj as BundleKey;
            if (other == null) return false;

            return type == other.type && subtype == other.subtype && innerKey == other.innerKey;
        }

        public override int GetHashCode() {
            // A null subtype hashes the same as an empty one; Equals still keeps those two keys
            // apart, so they only share a hash value.
            if (subtype == null ) return type.GetHashCode() ^ string.Empty.GetHashCode() ^ innerKey.GetHashCode();
            return type.GetHashCode() ^ subtype.GetHashCode() ^ innerKey.GetHashCode();
        }

        // Implements the == operator
        public static bool operator ==(BundleKey a, BundleKey b) {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b)) return true;
            
            // If one is null but not both, return false.
            if (ReferenceEquals(a,null) || ReferenceEquals(b,null)) return false;

            // Both sides are non-null here, so this reaches the field-by-field Equals.
            return a.Equals(b);
        }

        public static bool operator !=(BundleKey a, BundleKey b) {
            return !(a == b);
        }
    }
}
