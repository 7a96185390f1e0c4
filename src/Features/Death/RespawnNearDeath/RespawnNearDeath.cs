using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Cysharp.Threading.Tasks;
using HarmonyLib;
using NineSolsQoL.Core;
using UnityEngine;

namespace NineSolsQoL.Features.Death.RespawnNearDeath {

    /// <summary>
    /// Keeps the safe ground the player passed in the current scene: a position is saved
    /// whenever the game saves a safe ground.
    /// Restarted every time the scene is loaded, so the arrival spot is always the first
    /// point.
    /// </summary>
    internal static class SafeTrail {
        /// <summary>A new spot is only saved once the player has moved this far.</summary>
        private const float MinSpacing = 16f;
        /// <summary>Cap, so that a long scene cannot grow it forever.</summary>
        private const int MaxPoints = 500;

        /// <summary>
        /// Points are stored relative to the level root, so they can be turned back into world
        /// positions against whatever root the level has when they are used.
        /// </summary>
        private static readonly List<Vector3> points = new List<Vector3>();
        public static string Scene { get; private set; } = "";
        /// <summary>True when the first point is where the player entered the scene.</summary>
        public static bool StartsAtEntrance { get; private set; }

        /// <summary>
        /// Set while the game is rebuilding the level itself (ResetLevel): the positions it
        /// saves then are not where the player walked, and must not pollute the trail.
        /// </summary>
        public static bool Paused;

        /// <summary>The safe spots passed since the scene was entered, relative to the level root.</summary>
        public static IReadOnlyList<Vector3> Points => points;

        public static void OnSceneLoaded(GameLevel level) {
            Restart(level.SceneName, startsAtEntrance: true);
        }

        public static void Record(SafeGroundRecorder recorder, Vector3 position) {
            // Paused is set only around ResetLevel in FinishQuickRevive, so positions saved during
            // the reset never reach the trail.
            if (Paused) return;
            try {
                var core = GameAccess.CoreInLevel();
                // Only the player's own recorder feeds the trail; any other SafeGroundRecorder is
                // ignored.
                if (core == null || recorder != core.player.SafeGroundRecorder) return;

                var level = core.gameLevel;
                // A save in a scene the trail does not know means OnSceneLoaded was missed. The
                // first point then lies somewhere inside the scene, so it must not be taken as the
                // entrance.
                if (level.SceneName != Scene) Restart(level.SceneName, startsAtEntrance: false);

                // Level-local, matching the bounds built by ArenaTracker.Relative and the position
                // ReloadSceneAt expects.
                var relative = position - level.transform.position;
                // Distance is measured in x and y only. With a spacing of 16, a save 10 units from
                // the last point is dropped, and one 20 units away is kept. The first point of a
                // scene is always kept.
                if (points.Count > 0 && Vector2.Distance(points[points.Count - 1], relative) < MinSpacing) return;

                points.Add(relative);
                // On reaching 501 points, index 250 is removed and 500 remain. The first point
                // (the entrance used by FindBossRespawn) and the newest points are never the ones
                // dropped.
                if (points.Count > MaxPoints) points.RemoveAt(MaxPoints / 2);
            } catch (Exception ex) {
                Log.Error($"SafeTrail.Record failed: {ex}");
            }
        }

        public static string Describe() {
            if (points.Count == 0) return $"trail in '{Scene}': empty";
            return $"trail in '{Scene}': {points.Count} points, startsAtEntrance={StartsAtEntrance}, " +
                $"first {points[0]}, last {points[points.Count - 1]} (relative to the level root)";
        }

        private static void Restart(string scene, bool startsAtEntrance) {
            Scene = scene;
            StartsAtEntrance = startsAtEntrance;
            points.Clear();
            Log.Debug($"Safe ground trail restarted in {scene} (startsAtEntrance={startsAtEntrance})");
        }
    }

    /// <summary>
    /// Remembers the last fight entrance, i.e where a PlayerWalkToTrigger started walking
    /// the player into an arena, together with the newest safe ground outside its areas.
    /// </summary>
    internal static class ArenaTracker {
        /// <summary>The area must reach this far around the walk point to count as that trigger's.</summary>
        private const float Margin = 64f;

        private static string entranceScene = "";
        private static string entranceName = "";
        /// <summary>Newest safe ground outside the last fight entrance, relative to that scene's root.</summary>
        private static Vector3? entranceRespawn;

        public static void OnSceneLoaded(GameLevel level) {
            // Reloading the same scene, as the boss respawn does, keeps the entrance point, so
            // later deaths in that fight can reuse it.
            if (level.SceneName != entranceScene) {
                // Left the entrance's scene, so its respawn point no longer applies.
                entranceRespawn = null;
            }
        }

        public static void OnWalkTrigger(PlayerWalkToTrigger trigger) {
            try {
                // A trigger that reports it already fired is skipped, so later calls cannot
                // replace the point found at its first firing.
                if (GamePrivates.WasTriggered(trigger)) return;

                var core = GameAccess.CoreInLevel();
                if (core == null) return; // the level is being torn down
                var origin = core.gameLevel.transform.position;

                var colliders = trigger.GetComponentsInChildren<Collider2D>();
                // Bounds are shifted to level-local coordinates so they compare directly with
                // trail points.
                var areas = colliders
                    .Select(c => Relative(c.bounds, origin)).ToList();

                entranceScene = core.gameLevel.SceneName;
                entranceName = trigger.transform.HierarchyPath();
                // The point is taken now, while the trail still holds the ground walked before the
                // arena. It is null when the trail belongs to another scene or every point lies
                // inside these areas.
                entranceRespawn = NewestTrailPointOutside(core, areas);

                // Everything below only writes to the log.
                if (!Log.DebugEnabled) return;
                var playerPosition = core.player.transform.position;
                Log.Debug($"Fight entrance '{entranceName}' fired with the player at {playerPosition}: " +
                    $"respawn point {(entranceRespawn.HasValue ? $"{entranceRespawn.Value + origin}" : "none found")}");
                foreach (var area in colliders) {
                    Log.Debug($"  entrance area '{area.transform.HierarchyPath()}' {area.bounds.Describe()}");
                }
                if (trigger.walkTo != null) {
                    Log.Debug($"  walks the player to {trigger.walkTo.position}");
                }
                foreach (var hit in Physics2D.OverlapPointAll(playerPosition)) {
                    if (hit.isTrigger && !colliders.Contains(hit) && hit.GetComponent<PlayerSensor>() != null) {
                        Log.Debug($"  player also inside sensor '{hit.transform.HierarchyPath()}' {hit.bounds.Describe()}");
                    }
                }
            } catch (Exception ex) {
                Log.Error($"ArenaTracker.OnWalkTrigger failed: {ex}");
            }
        }

        /// <summary>
        /// The respawn point for dying in the scene's boss arena, and how it was found.
        /// </summary>
        public static Vector3? FindBossRespawn(GameCore core, out string how) {
            var scene = core.gameLevel.SceneName;
            var origin = core.gameLevel.transform.position;
            // Only BossArea objects that are active and have an enabled Collider2D count. Objects
            // without a collider are dropped.
            var areas = UnityEngine.Object.FindObjectsOfType<BossArea>()
                .Select(area => area.GetComponent<Collider2D>())
                .Where(c => c != null && c.enabled)
                .Select(c => Relative(c.bounds, origin)).ToList();
            // Fallbacks run in this order: trail point outside the boss area, then the entrance
            // point, then the scene's first trail point.
            if (areas.Count > 0) {
                var fromTrail = NewestTrailPointOutside(core, areas);
                if (fromTrail != null) {
                    how = "outside the boss area";
                    return fromTrail;
                }
            }
            // The entrance point is used only in its own scene, and only if it does not lie within
            // the margin of the current boss areas.
            if (entranceRespawn != null && entranceScene == scene &&
                !areas.Any(area => IsInside(area, entranceRespawn.Value))) {
                // The fight's encounter trigger: the point where the game started the fight,
                // when the trail holds no safe ground outside the boss area.
                how = $"before the fight entrance '{entranceName}'";
                return entranceRespawn;
            }
            // Points[0] is the arrival spot only when the trail was restarted by a scene load. A
            // trail restarted mid-scene is skipped here.
            if (SafeTrail.Scene == scene && SafeTrail.StartsAtEntrance && SafeTrail.Points.Count > 0) {
                how = "where the player entered the scene";
                return SafeTrail.Points[0];
            }
            how = "no fight entrance, boss area or scene entrance known";
            return null;
        }

        /// <summary>How the tracker currently sees the level, for the debug dump.</summary>
        public static IEnumerable<string> Describe(GameCore core) {
            yield return entranceRespawn.HasValue ?
                $"last fight entrance '{entranceName}' in {entranceScene}, respawn point {entranceRespawn} (relative)" :
                "no fight entrance fired yet";
            foreach (var trigger in UnityEngine.Object.FindObjectsOfType<PlayerWalkToTrigger>(includeInactive: true)) {
                var areas = string.Join(", ", trigger.GetComponentsInChildren<Collider2D>(true).Select(c => c.bounds.Describe()));
                yield return $"walk trigger '{trigger.transform.HierarchyPath()}' active={trigger.isActiveAndEnabled} " +
                    $"triggered={GamePrivates.WasTriggered(trigger)} areas=[{areas}] " +
                    $"walkTo={(trigger.walkTo != null ? trigger.walkTo.position.ToString() : "none")}";
            }
            foreach (var area in UnityEngine.Object.FindObjectsOfType<BossArea>(includeInactive: true)) {
                var collider = area.GetComponent<Collider2D>();
                yield return $"boss area '{area.transform.HierarchyPath()}' active={area.isActiveAndEnabled} " +
                    $"bounds={(collider != null ? collider.bounds.Describe() : "none")}";
            }
        }

        /// <summary>
        /// Newest trail point that is not inside any of the given areas.
        /// Null when the trail is some other scene's.
        /// </summary>
        private static Vector3? NewestTrailPointOutside(GameCore core, List<Bounds> areas) {
            // Points from another scene are relative to a different root and would land in the
            // wrong place.
            if (SafeTrail.Scene != core.gameLevel.SceneName) return null;
            var points = SafeTrail.Points;
            // Newest first, so the answer is the last safe ground before the areas were entered.
            for (var i = points.Count - 1; i >= 0; i--) {
                var point = points[i];
                if (!areas.Any(area => IsInside(area, point))) return point;
            }
            return null;
        }

        /// <summary>
        /// Each area is widened by Margin on every side, and z is ignored. For an area spanning x
        /// 100 to 300, a point at x 50 counts as inside (the limit is 36), while x 30 is outside.
        /// </summary>
        private static bool IsInside(Bounds area, Vector3 point) {
            return point.x >= area.min.x - Margin && point.x <= area.max.x + Margin &&
                point.y >= area.min.y - Margin && point.y <= area.max.y + Margin;
        }

        /// <summary>Bounds of a collider, relative to the level root instead of to the world.</summary>
        private static Bounds Relative(Bounds bounds, Vector3 origin) {
            // Only the centre moves; the size is unchanged.
            return new Bounds(bounds.center - origin, bounds.size);
        }
    }

    /// <summary>
    /// Where a death happened, recorded while the player is still alive and the game
    /// still knows the safe ground.
    /// </summary>
    internal sealed class DeathSnapshot {
        private static DeathSnapshot pending;

        public static void Record() {
            // Cleared first so a failed recording cannot leave an earlier death behind for Take.
            pending = null;
            try {
                var core = GameAccess.CoreInLevel();
                if (core == null) return;
                var player = core.player;
                pending = new DeathSnapshot {
                    Level = core.gameLevel,
                    Position = player.transform.position,
                    SafeGround = player.lastSafeGroundPosition,
                    InBossFight = GameAccess.IsBossFightActive(core),
                };
                if (Log.DebugEnabled) Log.Debug(
                    $"Died in {core.CurrentSceneName} at {pending.Position}: last safe ground {pending.SafeGround}, " +
                    $"boss fight {pending.InBossFight}, carrying Jin {core.playerGameData.CurrentGold} " +
                    $"XP {core.playerGameData.CurrentExp}, death bag rate {player.statData.DeathPenaltyRate.Value}");
            } catch (Exception ex) {
                pending = null;
                Log.Error($"DeathSnapshot.Record failed: {ex}");
            }
        }

        /// <summary>
        /// Take consumes the snapshot, so one death drives at most one respawn decision.
        /// </summary>
        public static DeathSnapshot Take() {
            var snapshot = pending;
            pending = null;
            return snapshot;
        }

        public GameLevel Level;
        public Vector3 Position;
        public Vector3 SafeGround;
        public bool InBossFight;
    }

    /// <summary>
    /// Decides how the player respawns after a death: where the map has a quick revive of
    /// its own and for special modes, the game's respawn is used.
    /// </summary>
    internal static class RespawnController {
        public static bool TryRespawn(PlayerDeadState deadState) {
            try {
                // Any exception falls back to the game's revive, because false lets the original
                // Revive run.
                return Respawn(deadState);
            } catch (Exception ex) {
                Log.Error($"Respawn failed, using the game's normal respawn: {ex}");
                return false;
            }
        }

        private static bool Respawn(PlayerDeadState deadState) {
            var death = DeathSnapshot.Take();
            var core = GameAccess.CoreInLevel();
            if (core == null || death == null) {
                Log.Info("Normal respawn: no death recorded in a loaded level");
                return false;
            }

            var reason = WhyNormalRespawn(core, deadState, death);
            if (reason != null) {
                Log.Info($"Normal respawn: {reason}");
                return false;
            }

            // InBossFight was read at death time; the fight state may already be reset by now.
            return death.InBossFight ? RespawnAfterBossFight(core) : RespawnOnSafeGround(core, death);
        }

        private static string WhyNormalRespawn(GameCore core, PlayerDeadState deadState, DeathSnapshot death) {
            if (!RespawnNearDeathFeature.Enabled.Value) return "disabled in the config";
            if (RCGSetting.DebugSetting.IsDebugMode) return "game debug mode";
            // A map's own quick revive takes precedence over this respawn.
            if (deadState.CanQuickRevive()) return "this map has its own quick revive";
            if (ScriptableObjectSingleton<VRChallengeConfig>.Instance.IsChallengingVR) return "VR challenge";
            if (core.playerGameData.memoryMode.CurrentValue) return "memory mode";
            if (core.IsInLeaderboardChallengeMode) return "leaderboard challenge";
            if (core.tutorialSettings.FindNextTutorialEntry() != null) return "the game respawns you into a tutorial";
            if (core.currentCoreState != GameCore.GameCoreState.Gameplay) return $"game state {core.currentCoreState}";
            // Compared by reference, so the same scene loaded again counts as a different level.
            if (death.Level != core.gameLevel) return "the level changed since the death";
            return null;
        }

        private static bool RespawnOnSafeGround(GameCore core, DeathSnapshot death) {
            // Vector3.zero is treated as nothing recorded, so a safe ground exactly at the world
            // origin also falls back to the normal respawn.
            if (death.SafeGround == Vector3.zero) {
                Log.Info("Normal respawn: no safe ground recorded");
                return false;
            }
            Log.Debug($"Respawning on the last safe ground {death.SafeGround} (died at {death.Position})");
            Respawner.QuickReviveAt(core, death.SafeGround);
            return true;
        }

        private static bool RespawnAfterBossFight(GameCore core) {
            if (!RespawnNearDeathFeature.BossRespawnOutsideArena.Value) {
                Log.Info("Normal respawn: boss respawn disabled in the config");
                return false;
            }
            var position = ArenaTracker.FindBossRespawn(core, out var how);
            if (position == null) {
                Log.Info($"Normal respawn: died in a boss fight but found no respawn point ({how})");
                return false;
            }
            Log.Debug($"Died in a boss fight: reloading {core.CurrentSceneName} with the player at " +
                $"{position.Value + core.gameLevel.transform.position} ({how})");
            // position is level-local; ReloadSceneAt adds the root of the reloaded level.
            Respawner.ReloadSceneAt(core, position.Value);
            return true;
        }
    }

    /// <summary>
    /// Brings the level back without the death screen.
    ///
    /// Quick revive resets the level and puts the player down on the last safe ground;
    /// reloading the scene restarts a boss fight, so the boss is asleep like on a fresh entry.
    /// </summary>
    internal static class Respawner {
        private const float FadeTime = 0.2f;

        public static void QuickReviveAt(GameCore core, Vector3 position) {
            // The penalty is applied through the game's own method. NoDeathPenalty's replacements
            // inside it therefore still decide whether Jin and experience are kept.
            var penalty = core.player.IsNeedDeathPenalty;
            if (penalty) core.playerGameData.PlayerDeathPenalty();
            Log.Debug(penalty ? "Death penalty applied with the game's PlayerDeathPenalty" : "Death penalty not needed");

            // The level reset runs only once the screen is black.
            core.FadeToBlack(FadeTime, () => FinishQuickRevive(position)).Forget();
        }

        private static void FinishQuickRevive(Vector3 position) {
            var core = GameAccess.CoreInLevel();
            // The core is fetched again because the fade is asynchronous.
            if (core == null) return; // the level switched during the fade
            var player = core.player;
            try {
                player.ResetParent();
                SafeTrail.Paused = true;
                try {
                    core.ResetLevel(clearDisposableData: false);
                } finally {
                    // finally makes sure the trail never stays paused, even if ResetLevel throws.
                    SafeTrail.Paused = false;
                }
                player.RestoreEverything();
                player.ChangeState(PlayerStateType.Idle);
                player.SetPosition(position);
                player.ForceOnGround();
                // The place where the player got up is the ground to return to from now on.
                player.SafeGroundRecorder.ForceSave(position);
                player.IsJustDead = false;
                core.gameLevel.UpdateCameraBounds();
                if (SingletonBehaviour<CameraManager>.IsAvailable()) {
                    CameraManager.Instance.ResetCamera2DDockerToPlayer();
                }
                core.soundManager.ambienceManager.BGMBackToNormalState();
            } catch (Exception ex) {
                Log.Error($"Quick revive failed, reloading at the last Root Node: {ex}");
                // The game's save-point respawn is the fallback. The fade-out below is skipped on
                // this path.
                player.RespawnAtSavePoint();
                return;
            }
            core.FadeOutBlack(FadeTime);
            Log.Debug($"Respawned at {position}");
            DebugTools.Watch("quick revive");
        }

        /// <summary>
        /// Loads the current scene again from the beginning of a fight, with the player
        /// put down at the given level-local position.
        ///
        /// The last teleport point is cleared first: when the scene was entered by a teleporter
        /// that spot holds, and the game would put the player there instead.
        /// </summary>
        public static void ReloadSceneAt(GameCore core, Vector3 levelPosition) {
            GamePrivates.ClearLastTeleportPoint(core);
            var change = new SceneConnectionPoint.ChangeSceneData {
                sceneName = core.gameLevel.gameObject.scene.name,
                playerSpawnPosition = () => SpawnPosition(levelPosition),
                ChangedDoneEvent = core.player.AllFull,
            };
            change.panData.panType = SceneConnectionPoint.CameraPanType.NoPan;
            core.ChangeScene(change).Forget();
            DebugTools.Watch("boss reload", 15f);
        }

        private static Vector3 SpawnPosition(Vector3 levelPosition) {
            var core = GameAccess.CoreInLevel();
            // Without a core in the level, the level-local position is used as a world position.
            var origin = core != null ? core.gameLevel.transform.position : Vector3.zero;
            return levelPosition + origin;
        }
    }

    internal static class RespawnNearDeathFeature {
        public static ConfigEntry<bool> Enabled = null!;
        public static ConfigEntry<bool> BossRespawnOutsideArena = null!;

        public static void Init(ConfigFile config) {
            var section = new ConfigSection(config, "RespawnNearDeath", "--------- Death ---------", "Respawn near death");
            Enabled = section.Bind("Enabled", true,
                "Respawn near where you died, on the last safe ground, instead of at the last Root Node. " +
                "Off: the game's respawn at the last Root Node for every death");
            BossRespawnOutsideArena = section.Bind("BossRespawnOutsideArena", true,
                "After dying in a boss fight, reload the room so the fight starts over and respawn just " +
                "outside the arena. Off: the game's respawn at the last Root Node after boss deaths");
            // Both trackers add their state to the shared debug dump.
            DebugTools.AddDumpSection(core => new[] { SafeTrail.Describe() }.Concat(ArenaTracker.Describe(core)));
        }
    }

    /// <summary>
    /// Records where deaths happen and which room the player enters through: the safe
    /// ground of the current scene, and the closest safe ground before a boss arena.
    ///
    /// PlayerDeadState.Revive sends the player back to the last Root Node; it gets a
    /// prefix that decides between that game respawn and an earlier place.
    /// </summary>
    [HarmonyPatch]
    internal static class RespawnNearDeathPatches {

        /// <summary>Remembers what the death looked like before the game resets it.</summary>
        [HarmonyPatch(typeof(PlayerDeadState), nameof(PlayerDeadState.OnStateEnter))]
        [HarmonyPrefix]
        private static void BeforeDeath() {
            DeathSnapshot.Record();
        }

        /// <summary>
        /// Skips the game's revive when the player was respawned near the death instead.
        /// </summary>
        [HarmonyPatch(typeof(PlayerDeadState), nameof(PlayerDeadState.Revive))]
        [HarmonyPrefix]
        private static bool BeforeRevive(PlayerDeadState __instance) {
            // A Harmony prefix returning false skips the original. The game's revive therefore
            // runs only when no respawn happened here.
            return !RespawnController.TryRespawn(__instance);
        }

        // Every safe ground the game saves goes into the trail.
        [HarmonyPatch(typeof(SafeGroundRecorder), nameof(SafeGroundRecorder.LastSafeGroundPosition), MethodType.Setter)]
        [HarmonyPostfix]
        private static void AfterSafeGround(SafeGroundRecorder __instance, Vector3 value) {
            // A postfix on the setter, so only values the game has actually stored are recorded.
            SafeTrail.Record(__instance, value);
        }

        [HarmonyPatch(typeof(GameCore), nameof(GameCore.SceneLoaded))]
        [HarmonyPostfix]
        private static void AfterSceneLoaded(GameLevel newLevel) {
            // Both resets share one try block. If the first one throws, the second is not reached.
            try {
                SafeTrail.OnSceneLoaded(newLevel);
                ArenaTracker.OnSceneLoaded(newLevel);
            } catch (Exception ex) {
                Log.Error($"RespawnNearDeath could not reset its data for the new scene: {ex}");
            }
        }

        [HarmonyPatch(typeof(PlayerWalkToTrigger), nameof(PlayerWalkToTrigger.Triggered))]
        [HarmonyPrefix]
        private static void BeforeWalkTrigger(PlayerWalkToTrigger __instance) {
            // As a prefix this runs before Triggered itself, so WasTriggered still shows the state
            // from before this call.
            ArenaTracker.OnWalkTrigger(__instance);
        }
    }
}
