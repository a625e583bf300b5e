using UnityEngine;

/// <summary>
/// Marks the root of a chain, which its ChainLinks look up.
/// </summary>
public class Chain : MonoBehaviour {
}
