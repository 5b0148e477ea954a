using UnityEngine;

/// <summary>
/// A searching POI that sees the player alerts every POI.
/// </summary>
public class POIVisionTrigger : MonoBehaviour
{
    public POIController poi;

    private void OnTriggerEnter(Collider other)
    {
        // Crowd NPCs carry this on their root too, with no POI set.
        if (poi != null && other.CompareTag("Player") && poi.isSearching)
        {
            poi.AlertEveryone();
        }
    }
}
