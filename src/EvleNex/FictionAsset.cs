/*
 * Stores a fiction engine's two text lists, facts and fictions, in an asset and converts them to
 * and from XML. ToXML writes one element per entry, with a V flag of 1 for facts and 0 for
 * fictions. FromXML reads the entries back into the lists by element name.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using EvleNex;

namespace EvleNex
{
    [System.Serializable]
    public class FictionAsset : ScriptableObject
    {
        public FictionEngineData fictionEngineData;
    }

    [System.Serializable]
    public class FictionEngineData
    {
        public List<string> Facts = new List<string>();
        public List<string> Fictions = new List<string>();

        public void Initiate()
        {
            // Each call appends six placeholder pairs, numbered from the current counts. Empty
            // lists get entries 0 to 5; lists that already hold two entries get 2 to 7.
            for (int i = 0; i < 6; i++)
            {
                string Fact = "New fact "+ Facts.Count.ToString();
                Facts.Add(Fact);
                string fiction = "New fiction " + Fictions.Count.ToString();
                Fictions.Add(fiction);
            }
        }

        #region Serialization/Deserialization
        public XMLNode ToXML()
        {
            XMLNode node = new XMLNode("Data");

            foreach (string f in Facts)
            {
                XMLNode rootNode = new XMLNode("Fact");

                //Append all of the card info
                rootNode.SetAttribute("S", f.ToString());
                rootNode.SetAttribute("V", "1");

                node.AddNode(rootNode);
            }
            foreach (string f in Fictions)
            {
                XMLNode rootNode = new XMLNode("Fiction");

                //Append all of the card info
                rootNode.SetAttribute("S", f.ToString());
                rootNode.SetAttribute("V", "0");

                node.AddNode(rootNode);
            }

            return node;
        }

        public void FromXML(XMLNode node)
        {
            XMLNode dataNode = node.GetFirstNodeOfType("Data");
            List<XMLNode> FactNode = dataNode.GetNodesOfType("Fact");
            List<XMLNode> FictionNode = dataNode.GetNodesOfType("Fiction");

            // Entries are appended without clearing first, so reading into populated lists keeps
            // the old entries and repeats any that appear again.
            foreach (XMLNode FactDef in FactNode)
            {
                string factString = FactDef.GetAttribute ("S");
                string validity = FactDef.GetAttribute("V");
                bool validityBool = validity.Trim ().CompareTo ("0") != 0;
                Facts.Add(factString);
            }
            // The element name alone decides which list an entry joins; its V attribute does not.
            foreach (XMLNode FictionDef in FictionNode)
            {
                string factString = FictionDef.GetAttribute("S");
                string validity = FictionDef.GetAttribute("V");
                bool validityBool = validity.Trim ().CompareTo ("0") != 0;
                Fictions.Add(factString);
            }
        }
        #endregion
    }
}
