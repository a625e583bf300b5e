/*
 * When a Player-tagged collider enters, plays the completion clip at this spot and destroys this
 * trigger object.
 */
using UnityEngine;

public class CompletePuzzleTrigger : MonoBehaviour
{
    public AudioClip puzzleCompletedTheme;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag.Equals("Player"))
        {
            AudioSource.PlayClipAtPoint(puzzleCompletedTheme, transform.position);
            Destroy(gameObject);
        }
    }
}
