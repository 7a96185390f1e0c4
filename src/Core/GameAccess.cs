namespace NineSolsQoL.Core;

/// <summary>
/// The game's state as the features ask for it.
/// </summary>
internal static class GameAccess
{
    /// <summary>
    /// The GameCore while a level and Yi are loaded; null on the title screen and before the first scene.
    /// </summary>
    public static GameCore? CoreInLevel()
    {
        if (!SingletonBehaviour<GameCore>.IsAvailable()) return null;
        var core = SingletonBehaviour<GameCore>.Instance;
        return core.gameLevel != null && core.player != null ? core : null;
    }

    /// <summary>
    /// A boss fight runs while the boss HP bar has a boss: the same bar BossHPNumbers reads.
    /// </summary>
    public static bool IsBossFightActive(GameCore core)
        => core.monsterHpUI != null && core.monsterHpUI.CurrentBossHP != null;
}
