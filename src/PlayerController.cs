using UnityEngine;

/// <summary>
/// Kills the NPC that PlayerKillTrigger reports in reach when the kill key goes down; a kill makes
/// the player's mask dirty.
/// </summary>
public class PlayerController : MonoBehaviour
{
    // Read by NPCManager's health check: a POI death only starts a search while this is set.
    public bool maskDirty;

    private bool canKill;
    private GameObject killTarget;

    public void SetCanKill(bool value, GameObject target)
    {
        canKill = value;
        killTarget = target;
    }

    private void Update()
    {
        if (!canKill || killTarget == null || !Input.GetKeyDown(KeyCode.E))
            return;

        killTarget.GetComponent<NPCClient>().health = 0;
        maskDirty = true;
        Debug.Log("Player killed " + killTarget.name);
        SetCanKill(false, null);
    }
}
