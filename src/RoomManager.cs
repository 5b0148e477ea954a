/*
 * Keeps a single scene-wide registry of rooms keyed by name, filled from every Room in the scene
 * when it wakes. Callers look rooms up by name, pick random room names with a configurable bias
 * against an excluded list, ask for NavMesh points inside a room, and map a world position back to
 * the room whose box contains it.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoomManager : MonoBehaviour
{
    public static RoomManager Instance { get; private set; }

    /// <summary>
    /// The first room registered under a name wins; later duplicates only produce a warning.
    /// </summary>
    private Dictionary<string, Room> rooms = new Dictionary<string, Room>();

    [Header("Random Room Selection")]
    [SerializeField]
    private List<string> excludedRooms = new List<string>();

    /// <summary>
    /// Probability that GetRandomRoomName draws from the excluded rooms instead of the others; at
    /// 0.02, about one call in fifty.
    /// </summary>
    [SerializeField]
    [Range(0.0f, 1.0f)]
    private float excludedRoomChance = 0.02f;

    private void Awake()
    {
        // A second manager destroys its own GameObject so Instance keeps pointing at the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        RegisterAllRooms();
    }

    private void RegisterAllRooms()
    {
        Room[] foundRooms = FindObjectsByType<Room>(FindObjectsSortMode.None);

        foreach (Room room in foundRooms)
        {
            RegisterRoom(room);
        }
    }

    public void RegisterRoom(Room room)
    {
        if (!rooms.ContainsKey(room.RoomName))
        {
            rooms.Add(room.RoomName, room);
        }
        else
        {
            Debug.LogWarning("Duplicate room name detected: " + room.RoomName);
        }
    }

    public bool TryGetRoom(string roomName, out Room room)
    {
        return rooms.TryGetValue(roomName, out room);
    }

    public string GetRandomRoomName(bool useExclusionList = true)
    {
        if (rooms.Count == 0)
        {
            Debug.LogError("No rooms registered.");
            return string.Empty;
        }

        List<string> preferredPool = null;
        List<string> fallbackPool = null;

        // Only registered names are split, so excluded names with no matching Room never reach
        // either pool.
        if (useExclusionList && excludedRooms.Count > 0)
        {
            preferredPool = new List<string>();
            fallbackPool = new List<string>();

            foreach (string roomName in rooms.Keys)
            {
                if (excludedRooms.Contains(roomName))
                {
                    fallbackPool.Add(roomName);
                }
                else
                {
                    preferredPool.Add(roomName);
                }
            }
        }

        List<string> selectedPool;

        // With exclusion on, the excluded pool wins a roll against excludedRoomChance, otherwise
        // non-excluded rooms are used; if every registered room is excluded the excluded pool is
        // used anyway, and with exclusion off or an empty list all rooms are eligible.
        if (useExclusionList &&
            fallbackPool != null &&
            fallbackPool.Count > 0 &&
            Random.value < excludedRoomChance)
        {
            selectedPool = fallbackPool;
        }
        else if (useExclusionList && preferredPool != null && preferredPool.Count > 0)
        {
            selectedPool = preferredPool;
        }
        else if (useExclusionList && fallbackPool != null && fallbackPool.Count > 0)
        {
            selectedPool = fallbackPool;
        }
        else
        {
            selectedPool = new List<string>(rooms.Keys);
        }

        int randomIndex = Random.Range(0, selectedPool.Count);
        return selectedPool[randomIndex];
    }

    public Vector3 GetRandomPointInRoom(string roomName)
    {
        if (TryGetRoom(roomName, out Room room))
        {
            return room.GetRandomPointInRoom();
        }

        Debug.LogError("Room not found: " + roomName);
        return Vector3.zero;
    }
    public string GetRoomNameFromPosition(Vector3 worldPosition)
{
    // Dictionary order decides which room wins when boxes overlap, so overlapping rooms give no
    // fixed answer.
    foreach (var kvp in rooms)
    {
        Room room = kvp.Value;

        // Destroyed rooms compare equal to null in Unity and are skipped.
        if (room == null)
            continue;

        // Try to use a Collider on the room
        if (IsPositionInsideRoom(room, worldPosition))
        {
            return room.RoomName;
        }
    }

    Debug.LogWarning($"No room found for position {worldPosition}");
    return string.Empty;
}

private bool IsPositionInsideRoom(Room room, Vector3 position)
{
    BoxCollider collider = room.GetComponent<BoxCollider>();

    if (collider == null)
        return false;

    // The world-space bounds include height, so a point above or below the box counts as outside.
    return collider.bounds.Contains(position);
}
public bool IsRoomExcluded(string roomName)
{
    if (string.IsNullOrEmpty(roomName))
        return false;

    return excludedRooms.Contains(roomName);
}
public bool HasExcludedRooms()
{
    return excludedRooms != null && excludedRooms.Count > 0;
}
public string GetRandomExcludedRoomName()
{
    if (!HasExcludedRooms())
    {
        Debug.LogWarning("No excluded rooms configured.");
        return string.Empty;
    }

    // Picks from the configured list directly, so the name may not belong to a registered room.
    int randomIndex = Random.Range(0, excludedRooms.Count);
    return excludedRooms[randomIndex];
}
}
