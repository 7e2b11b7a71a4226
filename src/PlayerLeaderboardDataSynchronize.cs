/*
 * Memcpy-serialized record of one client's id, name and character choice, kept in the leaderboard
 * NetworkList.
 */
using Unity.Collections;
using Unity.Netcode;

public struct PlayerLeaderboardDataSynchronize : INetworkSerializeByMemcpy, System.IEquatable<PlayerLeaderboardDataSynchronize>
{
    public ulong clientId;
    public FixedString64Bytes name;
    public int characterSelectionIndex;
    /// <summary>
    /// Only clientId counts, so entries with the same id but different name or selection compare
    /// equal.
    /// </summary>
    public bool Equals(PlayerLeaderboardDataSynchronize other)
    {
        if (clientId != other.clientId)
        {
            return false;
        }
        return true;
    }
}
