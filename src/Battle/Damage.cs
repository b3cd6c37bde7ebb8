/*
 * Holds a single integer damage amount and parses one from text, falling back to a zero amount
 * when the text is not an integer.
 */
namespace Battle
{
    public struct Damage
    {
        public readonly int Amount;

        public Damage(int amount)
        {
            Amount = amount;
        }
        public static Damage Default()
        {
            return new Damage(0);
        }

        public static Damage FromString(string s)
        {
            int amount;
            if (!int.TryParse(s, out amount)) return Default();

            return new Damage(amount);
        }
    }
}
