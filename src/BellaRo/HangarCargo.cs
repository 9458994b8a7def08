/*
 * Hangar storage cargo: a ShipCargo constructed with the base argument 50.
 */
namespace BellaRo
{
    public class HangarCargo : ShipCargo
    {
        public HangarCargo()
            : base(50)
        {
        }
    }
}
