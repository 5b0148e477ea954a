/*
 * Flags the parent player as able to kill while an NPC-tagged collider overlaps this trigger,
 * passing that NPC as the target.
 */
using UnityEngine;

public class PlayerKillTrigger : MonoBehaviour
{
    [SerializeField]
    private PlayerController player;

    private void Awake()
    {
        if (player == null)
        {
            player = GetComponentInParent<PlayerController>();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("NPC"))
        {
            return;
        }

        player.SetCanKill(true, other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("NPC"))
        {
            return;
        }

        // Any NPC leaving clears the target, even if another NPC is still inside.
        player.SetCanKill(false, null);
    }
}
