/// <summary>
/// Lets an implementer expose a readable and writable byte input layer, range 0 to 255.
/// </summary>
public interface IInputLayerAdjustable
{
    byte InputLayer { get; set; }
}
