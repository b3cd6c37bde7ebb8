/*
 * Branches an execution graph on a list of tests, following link 0 when they evaluate true and
 * link 1 otherwise; Copy duplicates the tests into a fresh node.
 */
using UnityEngine;
using System.Collections.Generic;
using ExeQ;

namespace QuestSystem {
    [System.Serializable]
    public class DecisionNode : ExecutionNode
    {
        public List<DecisionTest> tests = new List<DecisionTest>(0);

        public DecisionNode() {

        }

        public DecisionNode Copy() {
            // The copy carries only the tests; links and other ExecutionNode state are not set
            // here.
            DecisionNode node = new DecisionNode();
            node.tests = new List<DecisionTest>(0);

            foreach(var test in tests) {
                node.tests.Add(test.Copy());
            }

            return node;
        }

        public bool Evaluate(ExecutionGraph graph) {

            // Tests fold left to right from a starting true, with no precedence: tests A (And), B
            // (Or), C (And) give ((true && A) || B) && C. An empty list yields true, and a first
            // test combined with Or always yields true at that step.
            bool result = true;
            foreach(var test in tests) {
                var testResult = test.Evaluate(graph);
                if(test.combineWithPrev == DecisionTest.DecisionCombineKey.And) {
                    result = result && testResult;
                }
                else {
                    result = result || testResult;
                }
            }

            return result;
        }

        public override ExecutionNode Execute (ExecutionGraph graph)
        {
            int linkedId = 0;
            if(Evaluate(graph) == false) {
                linkedId = 1;
            }
            return GetLinkedNode(graph, linkedId);
        }
    }
}
