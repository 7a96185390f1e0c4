// Stand-in for the game's core and levels: GameCore with its scene changes, fades and level reset, the level
// root, the fight entrance, the boss arena with its boss, and the drops that enemies leave.
using System;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class GameCore : SingletonBehaviour<GameCore>
{
    public enum GameCoreState { Init, Gameplay }

    public GameCoreState currentCoreState;
    public Player player;
    public PlayerGamePlayData playerGameData;
    public PlayerDeadRecord deadRecord;
    public GameLevel gameLevel;
    public bool IsInLeaderboardChallengeMode;
    public readonly TutorialSettings tutorialSettings = new();
    public readonly SoundManager soundManager = new();
    public readonly MonsterHPUI monsterHpUI = new();
    public AllTeleportPoints allTeleportPoints;
    public SavePanelUIController savePanelUiController;
    private TeleportPointData lastTeleportPoint;

    public string CurrentSceneName => gameLevel != null ? gameLevel.SceneName : "";

    // Starts a new game: the world, then Yi at the entrance of the first scene.
    public static GameCore StartGame()
    {
        var core = World.Build();
        core.currentCoreState = GameCoreState.Gameplay;
        core.ChangeScene(new SceneConnectionPoint.ChangeSceneData { sceneName = World.FirstScene });
        return core;
    }

    public UniTask ChangeScene(SceneConnectionPoint.ChangeSceneData data)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(data.sceneName);
        monsterHpUI.CurrentBossHP = null;
        // A scene loaded after a death is the respawn: the death penalty applies then.
        if (player.IsNeedDeathPenalty) _ = playerGameData.PlayerDeathPenalty();
        player.IsJustDead = false;
        SceneLoaded(World.BuildLevel(data.sceneName));
        player.SetPosition(lastTeleportPoint != null && lastTeleportPoint.sceneName == data.sceneName ? lastTeleportPoint.position
            : data.playerSpawnPosition != null ? data.playerSpawnPosition() : gameLevel.transform.position);
        data.ChangedDoneEvent?.Invoke();
        return default;
    }

    public void SceneLoaded(GameLevel newLevel) => gameLevel = newLevel;

    public void TeleportTo(TeleportPointData point)
    {
        lastTeleportPoint = point;
        ChangeScene(new SceneConnectionPoint.ChangeSceneData { sceneName = point.sceneName });
    }

    // The level as on entry: the enemies whole again, and Yi's safe ground back at the level's start.
    public void ResetLevel(bool clearDisposableData)
    {
        foreach (var posture in FindObjectsOfType<PostureSystem>()) posture.CurrentHealthValue = posture.MaxPostureValue;
        player.SafeGroundRecorder.LastSafeGroundPosition = gameLevel.transform.position;
    }

    // The screen goes black over the given seconds, then the action runs.
    public UniTask FadeToBlack(float duration, Action onBlack)
    {
        var done = new TaskCompletionSource();
        ApplicationUIGroupManager.Instance.Fade(1f, duration, () =>
        {
            try { onBlack(); done.SetResult(); }
            catch (Exception e) { done.SetException(e); }
        });
        return new UniTask(done.Task);
    }

    public void FadeOutBlack(float duration) => ApplicationUIGroupManager.Instance.Fade(0f, duration, null);
}

public class ApplicationUIGroupManager : SingletonBehaviour<ApplicationUIGroupManager>
{
    public Image blackCover;
    private float target, speed;
    private Action whenDone;

    internal void Fade(float alpha, float seconds, Action done)
    {
        target = alpha;
        speed = 1f / Math.Max(seconds, 0.001f);
        whenDone = done;
        blackCover.gameObject.SetActive(true);
    }

    private void Update()
    {
        if (!blackCover.gameObject.activeSelf) return;
        var color = blackCover.color;
        color.a = color.a < target ? Math.Min(target, color.a + speed * Time.deltaTime) : Math.Max(target, color.a - speed * Time.deltaTime);
        blackCover.color = color;
        if (color.a != target) return;
        if (target == 0f) blackCover.gameObject.SetActive(false);
        var done = whenDone;
        whenDone = null;
        done?.Invoke();
    }
}

public class SceneConnectionPoint
{
    public enum CameraPanType { NoPan }

    public class ChangeSceneData
    {
        public string sceneName;
        public Func<Vector3> playerSpawnPosition;
        public Action ChangedDoneEvent;
        public readonly PanData panData = new();
    }

    public class PanData
    {
        public CameraPanType panType;
    }
}

public class GameLevel : MonoBehaviour
{
    public string SceneName;

    // No camera in the stand-in.
    public void UpdateCameraBounds() { }
}

// Walks Yi into a fight when Yi steps into its trigger.
public class PlayerWalkToTrigger : MonoBehaviour
{
    public Transform walkTo;
    private bool triggered;

    private void Update()
    {
        if (!triggered && GetComponent<Collider2D>().bounds.Contains(Player.i.transform.position)) Triggered();
    }

    public void Triggered()
    {
        triggered = true;
        Player.i.WalkTo(walkTo.position);
    }
}

public class PlayerSensor : MonoBehaviour
{
}

// The fight starts when Yi enters the area.
public class BossArea : MonoBehaviour
{
    public PostureSystem boss;

    private void Update()
    {
        var bar = GameCore.Instance.monsterHpUI;
        if (bar.CurrentBossHP == null && boss.CurrentHealthValue > 0 && GetComponent<Collider2D>().bounds.Contains(Player.i.transform.position))
            bar.CurrentBossHP = new UIBossHP { bindingPosture = boss };
    }
}

public class MonsterHPUI
{
    public UIBossHP CurrentBossHP;
}

public class UIBossHP
{
    public PostureSystem bindingPosture;
}

public class MonsterState
{
}

public class BossPhaseChangeState : MonsterState
{
    public bool UseLoopAngry;
}

public class MonsterBase : MonoBehaviour
{
    public MonsterState currentMonsterState = new();
}

public class PostureSystem : MonoBehaviour
{
    public MonsterBase BindMonster;
    public int MaxPostureValue = 1000;
    public float CurrentHealthValue = 1000f;
    public float InternalInjury;

    public int GetPostureValue() => (int)CurrentHealthValue;

    // Half of a hit's damage is internal injury; the fight ends at 0 HP.
    public void ReceiveHit(float damage)
    {
        CurrentHealthValue = Math.Max(0f, CurrentHealthValue - damage);
        InternalInjury += damage / 2f;
        if (CurrentHealthValue == 0f) GameCore.Instance.monsterHpUI.CurrentBossHP = null;
    }
}

public interface IDropping
{
    void PickUp();
}

public abstract class AbstractDropping : IDropping
{
    public abstract void PickUp();
}

public class DropMoney : AbstractDropping
{
    public int amount;

    public override void PickUp() => GameCore.Instance.playerGameData.AddGold(amount, GoldSourceTag.Default);
}

public class DropArrow : IDropping
{
    // No arrows to refill in the stand-in.
    public void PickUp() { }
}

// A drop: it appears, lies until Yi touches it, then flies to Yi and is picked up.
public class DropItem : MonoBehaviour
{
    public enum States { AppearDelay, Neutral, Flying }

    private const float AppearTime = 0.3f, TouchDistance = 24f, FlySpeed = 600f;

    public States state;
    public bool IsTouchPlayerToPick = true;
    public bool IsNeedGroundToFlyToPlayer = true;
    public float ForceFlyToPlayerAfterTime;
    private bool afterLevelReset = true;
    private Transform flyTarget;
    private IDropping effect;
    private float flyCounter, appeared;
    private Rigidbody2D body;

    public static DropItem Drop(Vector3 at, IDropping effect)
    {
        var item = new GameObject("Drop " + effect.GetType().Name).AddComponent<DropItem>();
        item.transform.position = at;
        item.effect = effect;
        item.body = item.gameObject.AddComponent<Rigidbody2D>();
        item.gameObject.AddComponent<Collider2D>().size = new Vector2(10f, 10f);
        return item;
    }

    private void Update()
    {
        switch (state)
        {
            case States.AppearDelay:
                if ((appeared += Time.deltaTime) >= AppearTime) state = States.Neutral;
                break;
            case States.Neutral:
                var forced = ForceFlyToPlayerAfterTime > 0f && (flyCounter += Time.deltaTime) >= ForceFlyToPlayerAfterTime;
                if (afterLevelReset && (forced || Vector2.Distance(transform.position, Player.i.transform.position) <= TouchDistance))
                {
                    TurnOffSolid();
                    flyTarget = Player.i.CenterAnchor;
                    state = States.Flying;
                }
                break;
            case States.Flying:
                var next = Vector3.MoveTowards(transform.position, flyTarget.position, FlySpeed * Time.deltaTime);
                body.velocity = (next - transform.position) * (1f / Time.deltaTime);
                transform.position = next;
                if (next != flyTarget.position) break;
                effect.PickUp();
                Destroy(gameObject);
                break;
        }
    }

    private void TurnOffSolid() => GetComponent<Collider2D>().enabled = false;
}
