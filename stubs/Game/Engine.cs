// Stand-in for the game's engine layer: its singletons, settings, data flags and the UniTask type that its
// methods return. Each member does the plain thing its name says; only what the plug-in reads is here.
using System;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Cysharp.Threading.Tasks
{
    // Stand-in for UniTask: the game's awaitable, here a Task.
    public readonly struct UniTask
    {
        internal readonly Task task;

        public UniTask(Task task) => this.task = task;
    }

    public static class UniTaskExtensions
    {
        // Lets the task run to its end; an exception is only logged.
        public static void Forget(this UniTask task)
            => task.task?.ContinueWith(t => Console.Out.WriteLine($"[Error  :   UniTask] {t.Exception?.InnerException}"),
                TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
    }
}

public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
    public static T Instance { get; private set; }

    public static bool IsAvailable() => Instance != null;

    protected virtual void Awake() => Instance = (T)this;
}

public static class RCGLifeCycle
{
    // Kept for the whole run: never unloaded with a scene.
    public static void DontDestroyForever(GameObject target) => Object.DontDestroyOnLoad(target);
}

public static class ApplicationCore
{
    public static bool IsInBossMemoryMode;
}

public static class RCGSetting
{
    public static readonly DebugSettings DebugSetting = new();
}

public class DebugSettings
{
    public bool IsDebugMode;
}

public static class ScriptableObjectSingleton<T> where T : new()
{
    public static readonly T Instance = new();
}

public class VRChallengeConfig
{
    public bool IsChallengingVR;
}

public class TutorialSettings
{
    // No tutorial waits in the stand-in's world.
    public object FindNextTutorialEntry() => null;
}

public class SoundManager
{
    public readonly AmbienceManager ambienceManager = new();
}

public class AmbienceManager
{
    // No sound in the stand-in.
    public void BGMBackToNormalState() { }
}

public class CameraManager : SingletonBehaviour<CameraManager>
{
    // No camera in the stand-in.
    public void ResetCamera2DDockerToPlayer() { }
}

public class ScriptableDataFloat : Object
{
    private float currentValue;

    public float MaxValue = float.MaxValue;
    public ScriptableDataFloat ExternalRepository;

    // Never more than MaxValue: the excess is lost.
    public float CurrentValue { get => currentValue; set => currentValue = Math.Min(value, MaxValue); }
}

public class ScriptableDataBool
{
    public bool CurrentValue;
}

public class BoolVote
{
    public bool Result = true;
}

public class GameCondition
{
    public bool IsValid = true;
}

public class StatValue
{
    public float Value;
}

public class PlayerStatData
{
    public readonly StatValue DeathPenaltyRate = new() { Value = 1f };
}
