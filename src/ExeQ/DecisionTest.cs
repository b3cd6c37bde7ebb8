namespace ExeQ
{
    /// <summary>
    /// One test of a decision node: condition lines checked by the ConditionManager (e.g.
    /// IsDialogueFinished("key")), folded into the earlier tests' result by combineWithPrev.
    /// In XML: &lt;test combine='Or'&gt;lines&lt;/test&gt; (combine defaults to And).
    /// </summary>
    [System.Serializable]
    public class DecisionTest
    {
        public enum DecisionCombineKey
        {
            And,
            Or
        }

        public string conditions = string.Empty;
        public DecisionCombineKey combineWithPrev = DecisionCombineKey.And;

        public DecisionTest Copy()
        {
            DecisionTest test = new DecisionTest();
            test.conditions = conditions;
            test.combineWithPrev = combineWithPrev;
            return test;
        }

        /// <summary>
        /// A test with no condition lines passes.
        /// </summary>
        public bool Evaluate(ExecutionGraph graph)
        {
            if (string.IsNullOrEmpty(conditions) || conditions.Trim().Length == 0)
            {
                return true;
            }
            return ConditionManager.Instance.CheckConditions(conditions);
        }

        public static DecisionTest FromXML(XMLNode node)
        {
            DecisionTest test = new DecisionTest();
            test.conditions = node.Text ?? string.Empty;
            string combine = node.GetString("combine");
            if (!string.IsNullOrEmpty(combine) && combine.Trim().ToLowerInvariant() == "or")
            {
                test.combineWithPrev = DecisionCombineKey.Or;
            }
            return test;
        }
    }
}
