/*
 * Lists five journal shard identifiers within the Item namespace.
 */
namespace Item
{
    public enum JournalShard
    {
        J01S01,
        J01S02,
        J01S03,
        J02S02,
        J03S03
    }
}
