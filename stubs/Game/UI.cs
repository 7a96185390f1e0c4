// Stand-in for the game's menus: the conditions that show a button, the save panel at a Root Node, the pause
// menu's tabs, the teleport list, the Root Nodes and the shop.
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

public abstract class AbstractConditionComp : MonoBehaviour
{
    public bool FinalResultInverted;

    public bool FinalResult => isValid != FinalResultInverted;

    protected abstract bool isValid { get; }
}

public class TeleportPointMatchSavePanelCondition : AbstractConditionComp
{
    public TeleportPointData bindedTeleportPointData;

    // Whether Yi sits at this Root Node.
    protected override bool isValid => GameCore.Instance.savePanelUiController.CurrentSavePoint == bindedTeleportPointData;
}

public class AbilityActivatedCondition : AbstractConditionComp
{
    public class AbilityRef
    {
        public PlayerAbilityData AbilityData;
    }

    public readonly AbilityRef ability = new();

    protected override bool isValid => ability.AbilityData.IsAcquired;
}

namespace RCGMaker.Core
{
    public class GameFlagPropertyCondition : AbstractConditionComp
    {
        public FlagFieldBoolEntry FieldBool;

        protected override bool isValid => FieldBool.Value != FieldBool.IsResultInverted;
    }
}

// One bool field of a game flag, read by name.
public class FlagFieldBoolEntry
{
    public GameFlagBase flagBase;
    public string fieldName;
    public bool IsResultInverted;

    public bool Value => (bool)flagBase.GetType().GetProperty(fieldName).GetValue(flagBase);
}

public static class ConditionHelper
{
    public static bool IsAllValid(AbstractConditionComp[] conditions) => conditions.All(c => c.FinalResult);
}

public class UIControlButton : MonoBehaviour
{
    public AbstractConditionComp[] conditions = { };

    public bool IsAllValid => ConditionHelper.IsAllValid(conditions);
}

public enum PlayerInfoPanelType { Teleport = 0 }

public class UITabsItem : UIControlButton
{
    public PlayerInfoPanelType PanelType;
    public GameObject bindPanel;
}

public class MenuUI : MonoBehaviour
{
    public Transform tabsUI;
}

public class UIManager : SingletonBehaviour<UIManager>
{
    public MenuUI menuUI;
    public GameObject teleportPanel;
    public readonly ScriptableDataBool IsTabMenuAvailable = new() { CurrentValue = true };
    public readonly BoolVote playerInGameUIDisplayVote = new();
}

public class TeleportPointData : GameFlagBase
{
    public string FinalSaveID;
    public string sceneName;
    public Vector3 position;
}

public class AllTeleportPoints
{
    public TeleportPointData AGSavePoint;
    public readonly List<TeleportPointData> gameFlagDataList = new();

    public TeleportPointData LastSavedSavePoint { get; private set; }

    public void SetLastSaveItem(TeleportPointData point) => LastSavedSavePoint = point;
}

// A Root Node in a scene.
public class SavePoint : MonoBehaviour
{
    public TeleportPointData BindingTeleportPoint;
    public GameObject fluteCutScene;

    public void Sit()
    {
        var player = Player.i;
        player.SetPosition(transform.position);
        player.ChangeState(PlayerStateType.SitMeditateLv1);
        GameCore.Instance.savePanelUiController.Open(this);
    }
}

// The panel shown while Yi sits at a Root Node: each button shows when its conditions are valid.
public class SavePanelUIController : MonoBehaviour
{
    public UIControlButton TeleportButton;

    public TeleportPointData CurrentSavePoint { get; private set; }
    public SavePoint CurrentSavePointGameObjectOnScene { get; private set; }

    internal void Open(SavePoint node)
    {
        CurrentSavePoint = node.BindingTeleportPoint;
        CurrentSavePointGameObjectOnScene = node;
        gameObject.SetActive(true);
    }

    internal void Close()
    {
        CurrentSavePoint = null;
        CurrentSavePointGameObjectOnScene = null;
        gameObject.SetActive(false);
    }

    private void Update()
    {
        foreach (var button in GetComponentsInChildren<UIControlButton>(true)) button.gameObject.SetActive(button.IsAllValid);
    }
}

public class TeleportToSavePointAction : MonoBehaviour
{
    public enum TeleportCutscene { None = 0, FluteTeleportIn = 1 }

    public TeleportPointData teleportPointData;
    public TeleportCutscene teleportCutscene;
    public AbstractConditionComp[] conditions = { };
}

// A Root Node in the teleport list.
public class TeleportPointButton : MonoBehaviour
{
    public TeleportPointData teleportPointData;

    public void Submit() => SubmitImplementation();

    private void SubmitImplementation()
    {
        Player.i.ChangeState(PlayerStateType.Idle);
        GameCore.Instance.TeleportTo(teleportPointData);
    }
}

public class ItemData : Object
{
    public int amount;
}

public class MerchandiseOutcome
{
    public ScriptableDataFloat ModifyFlag;
    public int ModifyAmount;
}

public class MerchandiseData : Object
{
    public enum MerchandiseType { ItemToBuy, ItemToSell }

    public MerchandiseType merchandiseType;
    public ItemData mainMaterial;
    public MerchandiseOutcome OutcomeResult;

    // Takes the item sold, and changes the flag (the Jin) by the outcome's amount.
    internal void Trade()
    {
        if (mainMaterial != null) mainMaterial.amount--;
        OutcomeResult.ModifyFlag.CurrentValue += OutcomeResult.ModifyAmount;
    }
}

public class MerchandiseItemButton : MonoBehaviour
{
    public MerchandiseData bindData;
    public TextMeshProUGUI priceText;

    public bool HasEnoughMaterial => bindData.mainMaterial == null || bindData.mainMaterial.amount > 0;

    private void Start() => UpdateView();

    public void Submit()
    {
        if (HasEnoughMaterial) bindData.Trade();
        UpdateView();
    }

    private void UpdateView() => priceText.text = System.Math.Abs(bindData.OutcomeResult.ModifyAmount).ToString();
}
