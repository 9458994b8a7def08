/*
 * JSON node kinds; Array starts at one, so zero names no member.
 */
namespace XSystem.SimpleJSON
{
    public enum JSONNodeType
    {
        Array = 1,
        Object,
        String,
        Number,
        NullValue,
        Boolean,
        None
    }
}
