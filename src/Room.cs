/*
 * Marks a box-shaped trigger volume as a named room, logs NPC-tagged objects entering and leaving
 * it through overridable hooks, and picks random NavMesh points inside it.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(BoxCollider))]
public class Room : MonoBehaviour
{
    [SerializeField]
    private string roomName;

    public string RoomName => roomName;

    [SerializeField]
    private BoxCollider boxCollider;

    private void Awake()
    {
        EnsureCollider();
    }

    private void EnsureCollider()
    {
        if (boxCollider == null)
        {
            boxCollider = GetComponent<BoxCollider>();
        }

        // Forcing trigger mode makes Unity send the OnTrigger callbacks below instead of blocking
        // movement.
        boxCollider.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("NPC"))
        {
            return;
        }

        OnEntityEntered(other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("NPC"))
        {
            return;
        }

        OnEntityExited(other.gameObject);
    }

    protected virtual void OnEntityEntered(GameObject entity)
    {
        Debug.Log(entity.name + " entered room " + roomName);
    }

    protected virtual void OnEntityExited(GameObject entity)
    {
        Debug.Log(entity.name + " exited room " + roomName);
    }

    public Vector3 GetRandomPointInRoom()
    {
        // bounds is the world-space axis-aligned box, so a rotated room samples a larger footprint
        // than its collider.
        Bounds b = boxCollider.bounds;

        for (int i = 0; i < 5; i++)
        {
            Vector3 randomPoint = new Vector3(
                Random.Range(b.min.x, b.max.x),
                b.center.y,
                Random.Range(b.min.z, b.max.z)
            );

            // Up to five tries snap a random point at the box's center height to the nearest
            // NavMesh position within 2 units; the center returned after that may lie off the
            // NavMesh.
            if (NavMesh.SamplePosition(
                    randomPoint,
                    out NavMeshHit hit,
                    2.0f,
                    NavMesh.AllAreas))
            {
                return hit.position;
            }
        }

        // Failsafe: return center if no NavMesh point found
        return b.center;
    }
}
