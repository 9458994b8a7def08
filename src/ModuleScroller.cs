/*
 * Holds a scroll view reference, and its Start and Update are empty.
 */
using UnityEngine;

public class ModuleScroller : MonoBehaviour
{
	public UIScrollView scrollView;
	
	void Start()
	{
	}
	
	void Update()
	{
	}
}
