/*
 * Empty component whose constructor, TurnOn and TurnOf all do nothing when called.
 */
using UnityEngine;
using BellaRo;

namespace BellaRo
{
    public class RoomConsoleController : MonoBehaviour
    {
        public RoomConsoleController()
        {
        }

        public void TurnOn()
        {
        }

        public void TurnOf()
        {
        }
    }
}
