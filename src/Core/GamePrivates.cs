using System;
using HarmonyLib;
using UnityEngine;

namespace NineSolsQoL.Core;

/// <summary>
/// The game's private members that the features read or write, through Harmony's AccessTools.
/// </summary>
internal static class GamePrivates
{
    /// <summary>Whether the trigger has fired already.</summary>
    public static bool WasTriggered(PlayerWalkToTrigger trigger)
        => AccessTools.FieldRefAccess<PlayerWalkToTrigger, bool>("triggered")(trigger);

    /// <summary>Without a last teleport point, ChangeScene puts the player where it is told.</summary>
    public static void ClearLastTeleportPoint(GameCore core)
        => AccessTools.FieldRefAccess<GameCore, TeleportPointData>("lastTeleportPoint")(core) = null!;

    /// <summary>Null when one of DropItem's private members is missing.</summary>
    public static DropItemAccess? DropItems { get; } = DropItemAccess.Create();
}

/// <summary>
/// DropItem's private state: each field as a ref, so it can be read and written.
/// </summary>
internal sealed class DropItemAccess
{
    public AccessTools.FieldRef<DropItem, bool> AfterLevelReset = null!;
    public AccessTools.FieldRef<DropItem, Transform> FlyTarget = null!;
    public AccessTools.FieldRef<DropItem, IDropping> Effect = null!;
    public AccessTools.FieldRef<DropItem, float> FlyCounter = null!;
    public AccessTools.FieldRef<DropItem, Rigidbody2D> Body = null!;
    public Action<DropItem> TurnOffSolid = null!;

    public static DropItemAccess? Create()
    {
        try
        {
            return new DropItemAccess
            {
                AfterLevelReset = AccessTools.FieldRefAccess<DropItem, bool>("afterLevelReset"),
                FlyTarget = AccessTools.FieldRefAccess<DropItem, Transform>("flyTarget"),
                Effect = AccessTools.FieldRefAccess<DropItem, IDropping>("effect"),
                FlyCounter = AccessTools.FieldRefAccess<DropItem, float>("flyCounter"),
                Body = AccessTools.FieldRefAccess<DropItem, Rigidbody2D>("body"),
                TurnOffSolid = AccessTools.MethodDelegate<Action<DropItem>>(AccessTools.Method(typeof(DropItem), "TurnOffSolid")),
            };
        }
        catch (Exception e)
        {
            Log.Warning($"DropItem's private members are missing, so drops are left to the game: {e.Message}");
            return null;
        }
    }
}
