/*
 * A serializable name and string value pair for a quest variable.
 */
using System;

namespace QuestSystem
{
    [Serializable]
    public class QuestVariable
    {
        public string name;
        public string val;
    }
}
