/*
 * Chooses JSON text output as Compact, the zero default, or Indent.
 */
namespace XSystem.SimpleJSON
{
    public enum JSONTextMode
    {
        Compact,
        Indent
    }
}
