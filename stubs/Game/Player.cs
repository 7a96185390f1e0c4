// Stand-in for the game's player: Yi, the states the plug-in reads, the save data (Jin, experience, the death
// bag) and the death, heal, parry and dash rules that its features change.
using System;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

public enum PlayerStateType { Idle = 0, Dead = 10, SitMeditateLv1 = 46 }

public enum GoldSourceTag { Default, item, TransmuteUntoWealth }

public class Player : MonoBehaviour
{
    public const int MaxHealth = 100;
    private const float WalkSpeed = 300f, ParryWindow = 0.3f, DashTime = 0.3f, HealAmount = 30f;

    public static Player i;

    public Transform CenterAnchor;
    public PlayerAbilityData airDashAbility;
    public readonly PlayerStatData statData = new();
    public bool IsJustDead;
    public int health = 60;

    private PlayerDeadState deadState;
    private Vector3? walkTarget;
    private float healLeft, parryStart = float.NegativeInfinity, dashStart = float.NegativeInfinity;

    public PlayerStateType CurrentStateType { get; private set; }
    public SafeGroundRecorder SafeGroundRecorder { get; } = new();
    public Vector3 lastSafeGroundPosition => SafeGroundRecorder.LastSafeGroundPosition;
    public bool IsNeedDeathPenalty => IsJustDead;
    public bool IsWalking => walkTarget != null;
    public bool IsHealing => healLeft > 0f;
    public bool IsDashing => Time.time - dashStart < DashTime;

    // The game's check for the air dash: the story grants it.
    public bool AirDashUnlocked => airDashAbility.IsAcquired;
    // Seconds a heal takes.
    public float HealDuration => 1.2f;
    // Seconds after a parry starts in which it is a perfect parry.
    public float PerfectParryWindow => 0.1f;

    private void Awake()
    {
        i = this;
        deadState = new PlayerDeadState(this);
        CenterAnchor = new GameObject("CenterAnchor").transform;
        CenterAnchor.SetParent(transform);
        CenterAnchor.position = new Vector3(0f, 30f);
    }

    private void Update()
    {
        if (CurrentStateType == PlayerStateType.Dead)
        {
            deadState.OnStateUpdate();
            return;
        }
        if (walkTarget is { } target)
        {
            transform.position = Vector3.MoveTowards(transform.position, target, WalkSpeed * Time.deltaTime);
            if (transform.position == target) walkTarget = null;
        }
        if (IsHealing && (healLeft -= Time.deltaTime) <= 0f) health = Math.Min(MaxHealth, health + (int)HealAmount);
        // The whole stand-in world is safe ground.
        SafeGroundRecorder.LastSafeGroundPosition = transform.position;
    }

    public void WalkTo(Vector3 target) => walkTarget = target;

    public void SetPosition(Vector3 position)
    {
        transform.position = position;
        walkTarget = null;
    }

    public void ChangeState(PlayerStateType state)
    {
        // Standing up closes the save panel.
        if (CurrentStateType == PlayerStateType.SitMeditateLv1 && state != PlayerStateType.SitMeditateLv1)
            GameCore.Instance.savePanelUiController.Close();
        CurrentStateType = state;
        if (state == PlayerStateType.Dead) deadState.OnStateEnter();
    }

    public void RespawnAtSavePoint()
    {
        var core = GameCore.Instance;
        RestoreEverything();
        ChangeState(PlayerStateType.Idle);
        core.TeleportTo(core.allTeleportPoints.LastSavedSavePoint);
    }

    public void RestoreEverything() => health = MaxHealth;

    // Everything full, and up again if dead.
    public void AllFull()
    {
        RestoreEverything();
        if (CurrentStateType == PlayerStateType.Dead) ChangeState(PlayerStateType.Idle);
    }

    public void ResetParent() => transform.SetParent(null);

    // The stand-in's ground lies at y 0.
    public void ForceOnGround() => transform.position = new Vector3(transform.position.x, 0f);

    public bool AirDash()
    {
        if (!AirDashUnlocked) return false;
        transform.position += new Vector3(80f, 0f);
        return true;
    }

    public void StartHeal() => healLeft = HealDuration;

    public void Parry() => parryStart = Time.time;

    public void Dash() => dashStart = Time.time;

    // An enemy attack: parried when it lands within the parry window and from a side Yi can parry.
    public string ReceiveAttack(int damage, bool fromBehind)
    {
        var sinceParry = Time.time - parryStart;
        if (sinceParry <= ParryWindow && CanParryFrom(fromBehind))
            return sinceParry <= PerfectParryWindow ? "perfect parry" : "parry";
        TakeDamage(damage);
        return "hit";
    }

    // Yi parries only what comes from the front.
    private bool CanParryFrom(bool fromBehind) => !fromBehind;

    public void TakeDamage(int damage)
    {
        health = Math.Max(0, health - damage);
        if (health == 0) ChangeState(PlayerStateType.Dead);
    }
}

public class PlayerDeadState
{
    private const float DeathScreenTime = 2f;
    private readonly Player player;
    private float deadTime;

    public PlayerDeadState(Player player) => this.player = player;

    public void OnStateEnter()
    {
        deadTime = 0f;
        player.IsJustDead = true;
        GameCore.Instance.deadRecord.StorePlayerDataBeforeDead();
    }

    // The death screen, then the revive.
    internal void OnStateUpdate()
    {
        var before = deadTime;
        deadTime += Time.deltaTime;
        if (before < DeathScreenTime && deadTime >= DeathScreenTime) Revive();
    }

    // No map of the stand-in has a quick revive of its own.
    public bool CanQuickRevive() => false;

    public void Revive() => player.RespawnAtSavePoint();
}

public class SafeGroundRecorder
{
    public Vector3 LastSafeGroundPosition { get; set; }

    public void ForceSave(Vector3 position) => LastSafeGroundPosition = position;
}

public class PlayerGamePlayData
{
    public readonly ScriptableDataFloat goldField = new() { name = "Gold", MaxValue = 99999f };
    public readonly ScriptableDataBool memoryMode = new();

    public int CurrentGold { get => (int)goldField.CurrentValue; set => goldField.CurrentValue = value; }
    public int CurrentExp { get; set; }

    public void AddGold(int amount, GoldSourceTag sourceTag) => CurrentGold += amount;

    // The death penalty: what Yi carried is gone (it went into the death bag).
    public async Task PlayerDeathPenalty()
    {
        await Task.CompletedTask;
        CurrentGold = 0;
        CurrentExp = 0;
    }
}

public class PlayerDeadRecord
{
    public readonly GameCondition CanStoreDeadRecord = new();
    public readonly ScriptableDataFloat ContainMoney = new() { name = "DeadBagMoney" };
    public readonly ScriptableDataFloat ContainEXP = new() { name = "DeadBagExp" };

    public void StorePlayerDataBeforeDead()
    {
        if (!CanStoreDeadRecord.IsValid) return;
        var data = GameCore.Instance.playerGameData;
        ContainMoney.CurrentValue = data.CurrentGold;
        ContainEXP.CurrentValue = data.CurrentExp;
    }
}

public class GameFlagBase : Object
{
}

public class PlayerAbilityData : GameFlagBase
{
    public bool IsAcquired { get; set; }
}
