/*
 * Defines a status effect for battle, with a type, a set of string parameters that always includes
 * a duration, and serialization to and from an XMLNode. Definitions built from XML carry a display
 * name and an execution order and write them back out; definitions built in code write only the
 * key and parameters. The extension class gives each effect type its display label.
 */
using System;

namespace Battle
{
    public static class StatusEffectTypeExtension
    {
        /// <summary>
        /// DefensiveBubble is shown to players as "Shield"; every other type shows its enum member
        /// name unchanged.
        /// </summary>
        public static string ToName(this StatusEffectType type)
        {
            switch (type)
            {
                case StatusEffectType.DefensiveBubble:
                    return "Shield";
                default:
                    return type.ToString();
            }
        }
    }

    public class StatusEffectDefn
    {
        public const string NodeName = "sed";
        const string DurationParameterKey = "dur";
        /// <summary>
        /// -1 means the effect never runs out. It is both the constructor's default and the
        /// getter's fallback when no duration parameter exists.
        /// </summary>
        public const int DurationForPermanency = -1;

        /// <summary>
        /// Set only by the private constructor. ToXml uses it to decide whether to write "nam" and
        /// "exe".
        /// </summary>
        readonly bool isFullDefn;
        public readonly StatusEffectType Type;
        public readonly string Name;
        public readonly int ExecutionOrder;
        readonly ParameterCollection parameters = new ParameterCollection();
        /// <summary>
        /// The parameters string is merged first and the duration is written after it, so the
        /// duration argument always replaces any duration already in the string.
        /// </summary>
        public StatusEffectDefn(StatusEffectType type, int duration = DurationForPermanency, string parameters = null)
        {
            Type = type;
            this.parameters.UpdateParameters(parameters);
            this.parameters[DurationParameterKey] = duration.ToString();
            this.isFullDefn = false;
        }

        /// <summary>
        /// Chaining to the public constructor stores the permanent duration first, and the body
        /// then marks the definition as full. FromXml is the only caller shown.
        /// </summary>
        StatusEffectDefn(StatusEffectType type, string name, int executionOrder) : this(type)
        {
            this.Name = name;
            this.ExecutionOrder = executionOrder;
            this.isFullDefn = true;
        }

        public int Duration
        {
            get
            {
                if (this.parameters.HasKey(DurationParameterKey))
                    return int.Parse(this.parameters[DurationParameterKey]);
                return DurationForPermanency;
            }
        }

        /// <summary>
        /// The element gets "key" from the enum name and "par" only when the parameters render to a
        /// non-empty string. A full definition also gets "exe", and gets "nam" only if the name is
        /// non-empty.
        /// </summary>
        public XMLNode ToXml()
        {
            XMLNode node = new XMLNode(NodeName);
            node.SetAttribute("key", this.Type.ToString());
            string data = this.parameters.ToString();
            if (!string.IsNullOrEmpty(data))
                node.SetAttribute("par", data);

            if (this.isFullDefn)
            {
                if (!string.IsNullOrEmpty(this.Name))
                    node.SetAttribute("nam", this.Name);

                node.SetAttribute("exe", this.ExecutionOrder.ToString());
            }
            return node;
        }

        /// <summary>
        /// Returns null for a null node, the wrong element name or any parse error, which is
        /// logged. The parameters written as "par" are read back, so a node without a "dur"
        /// parameter gives the default permanent duration.
        /// </summary>
        public static StatusEffectDefn FromXml(XMLNode? n)
        {
            if (n == null || n.ElementName != NodeName)
                return null;
            try
            {
                var key = StringUtil.ParseEnum<StatusEffectType>(n.GetString("key"));
                var name = n.GetString("nam");
                var order = n.GetInteger("exe", 0);

                var defn = new StatusEffectDefn(key, name, order);
                // This runs after the constructor has stored the default duration, so a duration
                // inside "par" replaces that default.
                defn.parameters.UpdateParameters(n.GetString("par"));
                return defn;
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
                return null;
            }
        }
    }
}
