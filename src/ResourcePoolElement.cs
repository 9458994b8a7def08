/// <summary>
/// An object that a ResourcePool can hold. The pool numbers each object it registers.
/// </summary>
public interface ResourcePoolElement
{
	int ResourceIndex { get; set; }
}
