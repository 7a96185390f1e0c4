// Stand-in for the game's scenes and save: the world is built in code. Two scenes with a Root Node each
// (Pavilion's is the Pavilion's node), a fight entrance and a boss arena in Forest, the menus and a shop.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class World
{
    public const string FirstScene = "Forest";

    private static readonly Vector3 PavilionRoot = new(0f, 0f), ForestRoot = new(5000f, 0f);

    // What lives for the whole game: the core, Yi, the save data and the menus.
    public static GameCore Build()
    {
        var core = Persistent("GameCore").AddComponent<GameCore>();
        core.gameObject.AddComponent<CameraManager>();
        var pavilion = Node("Pavilion", PavilionRoot + new Vector3(200f, 0f));
        var forest = Node("Forest", ForestRoot + new Vector3(100f, 0f));
        core.allTeleportPoints = new AllTeleportPoints { AGSavePoint = pavilion, gameFlagDataList = { pavilion, forest } };
        core.allTeleportPoints.SetLastSaveItem(pavilion);
        core.playerGameData = new PlayerGamePlayData { CurrentGold = 500, CurrentExp = 200 };
        core.deadRecord = new PlayerDeadRecord();
        core.player = Persistent("Yi").AddComponent<Player>();
        core.player.airDashAbility = new PlayerAbilityData { name = "AirDash" };
        var teleport = new PlayerAbilityData { name = "Teleport" };

        var ui = Persistent("UI");
        var manager = ui.AddComponent<UIManager>();
        var cover = Child(ui, "BlackCover").AddComponent<Image>();
        cover.color = new Color(0f, 0f, 0f, 0f);
        cover.gameObject.SetActive(false);
        ui.AddComponent<ApplicationUIGroupManager>().blackCover = cover;

        var panel = Child(ui, "SavePanel").AddComponent<SavePanelUIController>();
        core.savePanelUiController = panel;
        var teleportButton = Child(panel.gameObject, "Teleport").AddComponent<UIControlButton>();
        var flag = teleportButton.gameObject.AddComponent<RCGMaker.Core.GameFlagPropertyCondition>();
        flag.FieldBool = new FlagFieldBoolEntry { flagBase = teleport, fieldName = nameof(PlayerAbilityData.IsAcquired) };
        teleportButton.conditions = new AbstractConditionComp[] { flag, AtNode(teleportButton.gameObject, pavilion, false) };
        panel.TeleportButton = teleportButton;
        var pavilionButton = Child(panel.gameObject, "Pavilion").AddComponent<UIControlButton>();
        pavilionButton.conditions = new AbstractConditionComp[] { AtNode(pavilionButton.gameObject, pavilion, true) };
        var toPavilion = Child(pavilionButton.gameObject, "Action").AddComponent<TeleportToSavePointAction>();
        toPavilion.teleportPointData = pavilion;
        toPavilion.teleportCutscene = TeleportToSavePointAction.TeleportCutscene.FluteTeleportIn;
        panel.gameObject.SetActive(false);

        manager.menuUI = Child(ui, "Menu").AddComponent<MenuUI>();
        manager.menuUI.tabsUI = Child(manager.menuUI.gameObject, "Tabs").transform;
        manager.teleportPanel = Child(ui, "TeleportPanel");
        var tab = Child(manager.menuUI.tabsUI.gameObject, "TeleportTab").AddComponent<UITabsItem>();
        tab.PanelType = PlayerInfoPanelType.Teleport;
        tab.bindPanel = manager.teleportPanel;
        var hasTeleport = tab.gameObject.AddComponent<AbilityActivatedCondition>();
        hasTeleport.ability.AbilityData = teleport;
        tab.conditions = new AbstractConditionComp[] { hasTeleport, AtNode(tab.gameObject, pavilion, false) };
        foreach (var node in core.allTeleportPoints.gameFlagDataList)
            Child(manager.teleportPanel, node.name).AddComponent<TeleportPointButton>().teleportPointData = node;
        manager.teleportPanel.SetActive(false);

        var shop = Child(ui, "Shop");
        Merchandise(shop, "Money Bag", MerchandiseData.MerchandiseType.ItemToSell, new ItemData { name = "Money Bag", amount = 3 }, 100, core);
        Merchandise(shop, "Medicine", MerchandiseData.MerchandiseType.ItemToBuy, null, -50, core);
        shop.SetActive(false);
        return core;
    }

    // A scene's objects, around its level root.
    public static GameLevel BuildLevel(string scene)
    {
        var level = new GameObject("Level").AddComponent<GameLevel>();
        level.SceneName = scene;
        level.transform.position = scene == "Forest" ? ForestRoot : PavilionRoot;
        var core = GameCore.Instance;
        foreach (var node in core.allTeleportPoints.gameFlagDataList.Where(n => n.sceneName == scene))
        {
            var savePoint = Child(level.gameObject, node.name + " Root Node").AddComponent<SavePoint>();
            savePoint.transform.position = node.position;
            savePoint.BindingTeleportPoint = node;
            savePoint.fluteCutScene = Child(savePoint.gameObject, "FluteCutscene");
        }
        if (scene != "Forest") return level;

        var entrance = Child(level.gameObject, "FightEntrance").AddComponent<PlayerWalkToTrigger>();
        entrance.transform.position = ForestRoot + new Vector3(600f, 0f);
        Trigger(entrance.gameObject, new Vector2(40f, 200f));
        entrance.walkTo = Child(entrance.gameObject, "WalkTo").transform;
        entrance.walkTo.position = ForestRoot + new Vector3(900f, 0f);

        var area = Child(level.gameObject, "BossArea").AddComponent<BossArea>();
        area.transform.position = ForestRoot + new Vector3(1000f, 0f);
        Trigger(area.gameObject, new Vector2(400f, 300f));
        var boss = Child(area.gameObject, "Boss");
        area.boss = boss.AddComponent<PostureSystem>();
        area.boss.BindMonster = boss.AddComponent<MonsterBase>();
        return level;
    }

    private static TeleportPointData Node(string name, Vector3 position)
        => new() { name = name, FinalSaveID = name + "_RootNode", sceneName = name, position = position };

    private static AbstractConditionComp AtNode(GameObject on, TeleportPointData node, bool inverted)
    {
        var condition = on.AddComponent<TeleportPointMatchSavePanelCondition>();
        condition.bindedTeleportPointData = node;
        condition.FinalResultInverted = inverted;
        return condition;
    }

    private static void Merchandise(GameObject shop, string name, MerchandiseData.MerchandiseType type, ItemData item, int jin, GameCore core)
    {
        var row = Child(shop, name).AddComponent<MerchandiseItemButton>();
        row.bindData = new MerchandiseData
        {
            name = name, merchandiseType = type, mainMaterial = item,
            OutcomeResult = new MerchandiseOutcome { ModifyFlag = core.playerGameData.goldField, ModifyAmount = jin },
        };
        row.priceText = new GameObject("Price", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
        row.priceText.transform.SetParent(row.transform);
    }

    private static void Trigger(GameObject on, Vector2 size)
    {
        var collider = on.AddComponent<Collider2D>();
        collider.isTrigger = true;
        collider.size = size;
    }

    private static GameObject Persistent(string name)
    {
        var go = new GameObject(name);
        Object.DontDestroyOnLoad(go);
        return go;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }
}
