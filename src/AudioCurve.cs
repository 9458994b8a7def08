/// <summary>
/// How an SFXPlayer's sounds fade with distance. Callers write both Linear and LINEAR.
/// </summary>
public enum AudioCurve
{
	Linear,
	LINEAR = Linear,
	Logarithmic,
	Exponential
}
