/*
 * Describes a damage range and damage type, and converts it to and from colon-separated text such
 * as "3:7:Normal". FromString reads back what ToString writes.
 */
namespace Battle
{
    public struct DamageDefn
    {
        public readonly int Min;
        public readonly int Max;
        public readonly DamageType Type;

        public DamageDefn(int min, int max, DamageType type)
        {
            Min = min;
            Max = max;
            Type = type;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", Min, Max, Type);
        }
        public static DamageDefn Default()
        {
            return new DamageDefn(0, 0, DamageType.Normal);
        }

        public static DamageDefn FromString(string s)
        {
            // Null or empty text, fewer than three parts, or a non-integer bound all give Default,
            // the 0:0:Normal definition. Splitting at most three ways keeps any further colons
            // inside the type part, so "3:7:a:b" has type text "a:b".
            if (string.IsNullOrEmpty(s)) return Default();

            var split = s.Split(new[] {':'}, 3);
            if (split == null || split.Length != 3) return Default();

            int min;
            if (!int.TryParse(split[0], out min)) return Default();

            int max;
            if (!int.TryParse(split[1], out max)) return Default();

            DamageType type = split[2].ParseEnum<DamageType>();

            return new DamageDefn(min, max, type);
        }
    }
}
