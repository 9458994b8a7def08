using System.Collections.Generic;

/// <summary>
/// Free list of reusable objects. Add registers a newly made object as free and numbers it,
/// Dequeue takes a free one and Enqueue gives it back. Showing and hiding them is up to the
/// caller.
/// </summary>
public class ResourcePool<T> where T : ResourcePoolElement
{
	private Queue<T> mFreeElements;
	private int mNumberOfElements;

	public ResourcePool(int capacity)
	{
		mFreeElements = new Queue<T>(capacity);
	}

	public bool IsEmpty()
	{
		return mFreeElements.Count == 0;
	}

	public void Add(T element)
	{
		element.ResourceIndex = mNumberOfElements++;
		mFreeElements.Enqueue(element);
	}

	public T Dequeue()
	{
		return mFreeElements.Dequeue();
	}

	public void Enqueue(T element)
	{
		mFreeElements.Enqueue(element);
	}
}
