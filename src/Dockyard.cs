/*
 * An empty MonoBehaviour whose only member is an explicit parameterless constructor.
 */
using UnityEngine;
using BellaRo;

public class Dockyard : MonoBehaviour {
	public Dockyard() {}
}
