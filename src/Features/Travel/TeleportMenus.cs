using System.Linq;
using NineSolsQoL.Core;

namespace NineSolsQoL.Features.Travel;

/// <summary>
/// What the menus are showing: shared by the two teleport features, so each one only decides its
/// own setting.
/// </summary>
internal static class TeleportMenus
{
    // The game's enum values these checks compare with.
    private const PlayerStateType SitMeditateLv1 = (PlayerStateType)46;
    /// <summary>
    /// These are casts of raw numbers, so a change in the game's enum values changes their meaning
    /// without any error.
    /// </summary>
    private const PlayerInfoPanelType TeleportTabType = (PlayerInfoPanelType)0;
    private const TeleportToSavePointAction.TeleportCutscene FluteTeleportIn = (TeleportToSavePointAction.TeleportCutscene)1;

    /// <summary>
    /// The Root Node the player is sitting at, or null: the player sits, the panel's current save
    /// point is the one the node in the scene binds, and that node has its flute cutscene.
    /// </summary>
    public static TeleportPointData SittingNode(GameCore core)
    {
        var player = core.player;
        // Every state other than SitMeditateLv1 gives null, so a player standing at a node has no
        // sitting node.
        if (player == null || player.CurrentStateType != SitMeditateLv1) return null;

        // Precondition: core.savePanelUiController is not null. The callers check this, except the
        // dump's Describe.
        var panel = core.savePanelUiController;
        var node = panel.CurrentSavePointGameObjectOnScene;
        var data = panel.CurrentSavePoint;
        // The node must bind exactly the panel's current save point and have a flute cutscene.
        // Otherwise the result is null.
        return node != null && data != null && node.BindingTeleportPoint == data && node.fluteCutScene != null
            ? data
            : null;
    }

    public static bool PlayerIsSitting()
        => Player.i != null && Player.i.CurrentStateType == SitMeditateLv1;

    /// <summary>
    /// Whether the condition sits on the save panel's Teleport button or on a direct child of it.
    /// </summary>
    public static bool IsOnTeleportButton(AbstractConditionComp condition, GameCore core)
    {
        // This needs the same precondition as SittingNode: savePanelUiController must not be null.
        var button = core.savePanelUiController.TeleportButton;
        if (button == null) return false;

        var owner = condition.transform;
        // Only the button itself or a direct child matches; deeper descendants give false.
        return owner == button.transform || owner.parent == button.transform;
    }

    /// <summary>
    /// Whether the condition sits under the teleport's tab of the pause menu.
    /// </summary>
    public static bool IsOnTeleportTab(AbstractConditionComp condition)
    {
        // The search includes inactive parents, so a condition under a hidden tab still counts.
        var tab = condition.GetComponentInParent<UITabsItem>(true);
        return tab != null && IsTeleportTab(tab);
    }

    public static UITabsItem TeleportTab()
    {
        if (!SingletonBehaviour<UIManager>.IsAvailable()) return null;
        var menu = SingletonBehaviour<UIManager>.Instance.menuUI;
        if (menu == null || menu.tabsUI == null) return null;

        // Inactive tabs are searched too, and the first one that passes IsTeleportTab is returned.
        return menu.tabsUI.GetComponentsInChildren<UITabsItem>(true).FirstOrDefault(IsTeleportTab);
    }

    /// <summary>
    /// Whether the game lets the tab menu open.
    /// </summary>
    public static bool TabMenuAvailable()
    {
        if (!SingletonBehaviour<UIManager>.IsAvailable()) return false;
        var available = SingletonBehaviour<UIManager>.Instance.IsTabMenuAvailable;
        // A missing IsTabMenuAvailable value counts as unavailable.
        return available != null && available.CurrentValue;
    }

    /// <summary>
    /// The ability bound to the teleport's tab.
    /// </summary>
    public static PlayerAbilityData TeleportAbility()
    {
        var tab = TeleportTab();
        if (tab == null) return null;

        // The first condition with non-null AbilityData wins; conditions without it are skipped.
        foreach (var check in tab.GetComponentsInChildren<AbilityActivatedCondition>(true))
            if (check.ability.AbilityData != null) return check.ability.AbilityData;
        return null;
    }

    /// <summary>
    /// Whether the save panel's button that teleports to the Pavilion's Root Node (AGSavePoint) is
    /// valid here: its button and its action's conditions.
    /// </summary>
    public static bool PavilionButtonValid(GameCore core)
    {
        // When allTeleportPoints is missing the answer is false, never an exception.
        var destination = core.allTeleportPoints != null ? core.allTeleportPoints.AGSavePoint : null;
        if (destination == null) return false;

        // The action must target AGSavePoint, use the flute cutscene and sit under a
        // UIControlButton. Actions that fail any of these are ignored.
        var toDestination = core.savePanelUiController.GetComponentsInChildren<TeleportToSavePointAction>(true)
            .FirstOrDefault(t => t.teleportPointData == destination
                              && t.teleportCutscene == FluteTeleportIn
                              && t.GetComponentInParent<UIControlButton>(true) != null);
        if (toDestination == null) return false;

        var outerButton = toDestination.GetComponentInParent<UIControlButton>(true);
        // Both the outer button and the action's own conditions must be valid.
        return outerButton != null && outerButton.IsAllValid
            && ConditionHelper.IsAllValid(toDestination.conditions);
    }

    /// <summary>
    /// UIManager availability is checked before Instance is read.
    /// </summary>
    private static bool IsTeleportTab(UITabsItem tab)
        => tab.PanelType == TeleportTabType
            && SingletonBehaviour<UIManager>.IsAvailable()
            && tab.bindPanel != null
            && tab.bindPanel == SingletonBehaviour<UIManager>.Instance.teleportPanel;
}
