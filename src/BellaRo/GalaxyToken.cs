/*
 * Holds a token's type, sector, galaxy, current beacon and point, and moves the point onto the
 * beacon's x and y with z set to 0. MoveTo does this without raising the reach event, while
 * ResetPointToCurrentBeacon(true) raises it when a listener is attached.
 */
using System;
using UnityEngine;
 
namespace BellaRo
{
    public class GalaxyToken
    {
        public event Action<GalaxyToken> OnReachTargetBeacon;
 
        public byte TokenType;
 
        public int Sector;
 
        public int Galaxy;
       
        public Beacon Beacon;
 
        public Vector3 Point;
       
        public GalaxyToken(byte tokenType)
        {
            TokenType = tokenType;
            OnReachTargetBeacon = null;
        }
       
        /// <summary>
        /// Returns Point as a Vector2 through Unity's implicit conversion, which drops z.
        /// </summary>
        public Vector2 PointInGalaxyForCoordinateUI
        {
            get
            {
                return Point;
            }
        }
       
        public void MoveTo(Beacon targetBeacon)
        {
            this.Beacon = targetBeacon;
            this.ResetPointToCurrentBeacon(false);
        }
 
        public void ResetPointToCurrentBeacon(bool isAlsoFireOnReachTargetEvent)
        {
            Point.x = this.Beacon.x;
            Point.y = this.Beacon.y;
            Point.z = 0;
           
            if(isAlsoFireOnReachTargetEvent && OnReachTargetBeacon != null)
            {
                OnReachTargetBeacon(this);
            }
        }
    }
}
