/*
 * Counts NPC-tagged colliders currently inside this trigger in the public npcCount.
 */
using UnityEngine;

public class StealthDetector : MonoBehaviour
{
    public int npcCount = 0;

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("NPC"))
        {
            npcCount++;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("NPC"))
        {
            npcCount--;

            // Clamping keeps the count at zero if exits outnumber enters.
            if (npcCount < 0)
            {
                npcCount = 0;
            }
        }
    }
}
