/// <summary>
/// The magnet's mass tiers; Magnet compares them by their integer value (light 0, medium 1, heavy 2).
/// </summary>
public enum InterpretedMass {
	none = -1,
	light,
	medium,
	heavy,
	impossiblyHeavy
}
