/*
 * Placeholder condition whose Errors property rebuilds a one-entry list with a fixed message on
 * every access, replacing the inherited errors field.
 */
using UnityEngine;
using DataObjectStore;
using System.Collections.Generic;

namespace QuestSystem {
    public class InvalidCondition : QuestCondition {
        public override List<string> Errors  {
            get {
                errors = new List<string>();
                errors.Add("A Condition could not be made with #name.");
                return errors;
            }
        }
    }
}
