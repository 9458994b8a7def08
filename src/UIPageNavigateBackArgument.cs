/*
 * Tells the page returned to which page was left, with optional data.
 */
using UnityEngine;

public class UIPageNavigateBackArgument : UIPageArgument
{
    public UIPage.MenuPageType BackFromPageType;
    public object Argument;

    public UIPageNavigateBackArgument()
    { }
}
