/// <summary>Saved and sent as its int value, so new types go at the end.</summary>
public enum BarricadeType
{
    Wood,
    Metal,
    Sandbag,
    Concrete,
    BarbedWire
}
