/*
 * Relays drag start, drag out and drag end callbacks on this object to subscribers as events,
 * raising each only when it has subscribers.
 */
using UnityEngine;

public class TaskCardEvent : MonoBehaviour {
	public event System.Action DragStart;
	public event System.Action<GameObject> DragOut;
    public event System.Action DragEnd;

	void OnDragStart()
	{
		if (DragStart != null)
			DragStart();
	}
	
    void OnDragOut(GameObject dragObject)
	{
		if (DragOut != null)
			DragOut(dragObject);
	}
	
    void OnDragEnd()
	{
		if (DragEnd != null)
			DragEnd();
	}


}
