/// <summary>
/// The random-clip player that shockwaveSound already is; it plays while enabled.
/// </summary>
public class SoundRandomScript : shockwaveSound {
}
