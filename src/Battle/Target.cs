/*
 * A value pair naming which side (self, other or both) and which members (primary, secondary or
 * both) an action or effect hits. It round-trips through the text form "Party:PartyMember", and
 * empty or malformed text falls back to the other side's primary member.
 */
using Sfs2X.Entities.Data;

namespace Battle
{
    public struct Target
    {
        /// <summary>
        /// Bit flags: All is Self | Other, which is 3. The same holds for PartyMemberType.
        /// </summary>
        public enum PartyType : int
        {
            Self = 1,
            Other = 1 << 1,
            All = Self | Other,
        }

        public enum PartyMemberType
        {
            Primary = 1,
            Secondary = 1 << 1,
            All = Primary | Secondary
        }

        public readonly PartyType Party;
        public readonly PartyMemberType PartyMember;

        public Target(PartyType party, PartyMemberType partyMember)
        {
            this.Party = party;
            this.PartyMember = partyMember;
        }

        public static Target Default()
        {
            return new Target(PartyType.Other, PartyMemberType.Primary);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Party, PartyMember);
        }

        /// <summary>
        /// For example, "Self:Secondary" gives (Self, Secondary), while null, "" or text without a
        /// colon gives Default().
        /// </summary>
        public static Target FromString(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return Default();

            // With a limit of 2, only the first colon splits, so any further colons stay in the
            // member part given to ParseEnum.
            var ss = s!.Split(new[] {':'}, 2);
            if (ss == null || ss.Length != 2)
                return Default();

            var p = StringUtil.ParseEnum<PartyType>(ss[0]);
            var m = StringUtil.ParseEnum<PartyMemberType>(ss[1]);

            return new Target(p, m);
        }
    }
}
