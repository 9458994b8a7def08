using UnityEngine;
using BellaRo.Common;

/// <summary>
/// Empty placeholder component.
/// </summary>
public class ShipController : MonoBehaviour
{
}
