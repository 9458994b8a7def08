/// <summary>
/// Empty base type for data passed to a page's OnOpen.
/// </summary>
public class UIPageArgument
{
}
