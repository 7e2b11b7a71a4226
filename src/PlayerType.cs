/*
 * Enumerations for player roles, movement directions and powerup kinds; only PowerupType is marked
 * Serializable for Unity to store.
 */
using System;

public enum PlayerType
{
    BACKROOMER, SMILER, OG_BACKROOMER, SPECTATOR, SANDWESHE
}

public enum MoveDirection
{
    FORWARD, SIDEWAYS, BACKWARDS
}

[Serializable]
public enum PowerupType 
{
    GAURDIAN_ANGLE, RESPAWN_TEAMMATE, SPEED_BOOST, TEMP_SHIELD, RANDOM_TELEPORT, MAP, WALL_VISION, NULL
}
