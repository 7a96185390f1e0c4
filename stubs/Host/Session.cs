// The start program's game session: it plays the host's part. It starts the game stand-in, loads the plug-ins
// in <game folder>/BepInEx/plugins through the Chainloader, runs frames and carries out a player's commands,
// printing what the player would see after each one.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

public sealed class Session
{
    public const string Commands = "frames N [SECONDS], walk X Y, die, scene NAME, boss, hit N, hud, drop N, transmute, "
        + "shop, sell ITEM, buy ITEM, sit NODE, menu, teleport NODE, key KEY, airdash, heal, attack front|behind T, dashattack, quit";

    private readonly TextWriter output;

    public GameCore Core { get; }

    // sampleMods: GUIDs of other plug-ins to put beside this one, as a user who installed them would.
    public Session(string gameFolder, TextWriter output, params string[] sampleMods)
    {
        this.output = output;
        Console.SetOut(output);
        Chainloader.Initialize(gameFolder);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "NineSolsQoL.dll"), Path.Combine(Paths.PluginPath, "NineSolsQoL.dll"), true);
        foreach (var guid in sampleMods) WriteSampleMod(guid);
        Chainloader.Start();
        // The plug-ins' Start runs on the title screen's first frame, before a game is loaded.
        PlayerLoop.RunFrame();
        Core = GameCore.StartGame();
        PlayerLoop.RunFrame();
        PrintStatus();
    }

    // Carries out one command; false once the game is closed.
    public bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        var player = Core.player;
        var rest = string.Join(' ', words.Skip(1));
        switch (words[0])
        {
            case "quit":
                PlayerLoop.Shutdown();
                Print($"The game is closed. methods still patched: {Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Count > 0)}");
                return false;
            case "frames":
                Frames(int.Parse(words[1]), words.Length > 2 ? Number(words[2]) : 1f / 60f);
                break;
            case "walk":
                player.WalkTo(new Vector3(Number(words[1]), Number(words[2])));
                FramesUntil(() => !player.IsWalking);
                break;
            case "die":
                player.ChangeState(PlayerStateType.Dead);
                // The death screen, the revive and the fades.
                Frames(180);
                break;
            case "scene":
                Core.ChangeScene(new SceneConnectionPoint.ChangeSceneData { sceneName = rest });
                Frames(1);
                break;
            case "boss":
                var entrance = Object.FindObjectsOfType<PlayerWalkToTrigger>().FirstOrDefault();
                if (entrance == null) { Print("No fight entrance in this scene"); break; }
                player.WalkTo(entrance.transform.position);
                FramesUntil(() => !player.IsWalking && Core.monsterHpUI.CurrentBossHP != null);
                break;
            case "hit":
                var boss = Core.monsterHpUI.CurrentBossHP?.bindingPosture;
                if (boss == null) { Print("No boss fight"); break; }
                boss.ReceiveHit(Number(words[1]));
                Frames(1);
                break;
            case "hud":
                PrintHud();
                break;
            case "drop":
                DropItem.Drop(player.transform.position + new Vector3(150f, 0f), new DropMoney { amount = int.Parse(words[1]) });
                Frames(1);
                break;
            case "transmute":
                // A kill by a talisman explosion with Transmute Unto Wealth.
                Core.playerGameData.AddGold(10, GoldSourceTag.TransmuteUntoWealth);
                break;
            case "shop":
                var shop = ShopRows().First().transform.parent.gameObject;
                shop.SetActive(true);
                Frames(1);
                foreach (var row in ShopRows())
                    Print($"shop: {row.name} {(row.bindData.merchandiseType == MerchandiseData.MerchandiseType.ItemToSell ? "sells for" : "costs")} "
                        + $"{row.priceText.text} Jin{(row.bindData.mainMaterial != null ? $", you have {row.bindData.mainMaterial.amount}" : "")}");
                // The player leaves the shop; its rows can still be traded.
                shop.SetActive(false);
                break;
            case "sell":
            case "buy":
                var merchandise = ShopRows().FirstOrDefault(r => r.name == rest);
                if (merchandise == null) { Print($"No {rest} in the shop"); break; }
                merchandise.Submit();
                break;
            case "sit":
                var node = Object.FindObjectsOfType<SavePoint>().FirstOrDefault(n => n.BindingTeleportPoint.name == rest);
                if (node == null) { Print($"No Root Node {rest} in this scene"); break; }
                node.Sit();
                Frames(1);
                PrintMenus();
                break;
            case "menu":
                PrintMenus();
                break;
            case "teleport":
                Teleport(rest);
                break;
            case "key":
                Input.Press(Enum.Parse<KeyCode>(words[1], true));
                Frames(1);
                break;
            case "airdash":
                Print(player.AirDash() ? "Yi air dashes" : "Yi can't air dash");
                break;
            case "heal":
                var before = player.health;
                player.StartHeal();
                var frames = FramesUntil(() => !player.IsHealing);
                Print($"The heal took {frames / 60f:F2} s: health {before} -> {player.health}");
                break;
            case "attack":
                player.Parry();
                Frames((int)MathF.Round(Number(words[2]) * 60f));
                Print($"An attack from {(words[1] == "behind" ? "behind" : "the front")} {words[2]} s after the parry started: {player.ReceiveAttack(20, words[1] == "behind")}");
                break;
            case "dashattack":
                player.Dash();
                Frames(6);
                Print($"An attack while Yi dashes: {player.ReceiveAttack(20, false)}, health {player.health}");
                break;
            default:
                Print($"Commands: {Commands}");
                return true;
        }
        PrintStatus();
        return true;
    }

    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    private static void Frames(int count, float seconds = 1f / 60f)
    {
        for (var i = 0; i < count; i++) PlayerLoop.RunFrame(seconds);
    }

    // Runs frames until done (at most ten seconds of them) and counts them.
    private static int FramesUntil(Func<bool> done)
    {
        var frames = 0;
        for (; frames < 600 && !done(); frames++) PlayerLoop.RunFrame();
        return frames;
    }

    private static MerchandiseItemButton[] ShopRows() => Object.FindObjectsOfType<MerchandiseItemButton>(true);

    private void Teleport(string name)
    {
        var teleportButton = Core.savePanelUiController.TeleportButton;
        var tab = Object.FindObjectsOfType<UITabsItem>(true).First(t => t.PanelType == PlayerInfoPanelType.Teleport);
        if (!teleportButton.gameObject.activeInHierarchy && !(Core.savePanelUiController.gameObject.activeSelf && tab.IsAllValid))
        {
            Print("No teleport here: the Teleport button and tab are hidden");
            return;
        }
        var destination = Object.FindObjectsOfType<TeleportPointButton>(true).FirstOrDefault(b => b.teleportPointData.name == name);
        if (destination == null) { Print($"No Root Node {name} in the teleport list"); return; }
        destination.Submit();
        Frames(1);
    }

    private void PrintStatus()
    {
        var player = Core.player;
        var data = Core.playerGameData;
        var bag = Core.deadRecord;
        Print($"[{Core.CurrentSceneName}] Yi at {player.transform.position} {player.CurrentStateType}, health {player.health}/{Player.MaxHealth}"
            + $" | Jin {data.CurrentGold}, exp {data.CurrentExp} | death bag Jin {bag.ContainMoney.CurrentValue}, exp {bag.ContainEXP.CurrentValue}"
            + $" | last node {Core.allTeleportPoints.LastSavedSavePoint.name}");
        foreach (var drop in Object.FindObjectsOfType<DropItem>())
            Print($"  {drop.name} {drop.state} at {drop.transform.position}");
    }

    private void PrintHud()
    {
        var boss = Core.monsterHpUI.CurrentBossHP?.bindingPosture;
        Print(boss != null ? $"hud: boss bar {boss.GetPostureValue()}/{boss.MaxPostureValue}" : "hud: no boss bar");
        if (ApplicationUIGroupManager.Instance.blackCover.gameObject.activeSelf) Print("hud: the screen is black");
        foreach (var text in Object.FindObjectsOfType<TextMeshProUGUI>())
        {
            var rect = text.rectTransform;
            var at = new Vector2(rect.anchorMin.x * 1920f + rect.anchoredPosition.x, rect.anchorMin.y * 1080f + rect.anchoredPosition.y);
            var c = text.color;
            Print($"hud: text '{text.name}' \"{text.text}\" at {at} size {text.fontSize} colour ({c.r:F2}, {c.g:F2}, {c.b:F2}, {c.a:F2})");
        }
    }

    private void PrintMenus()
    {
        var panel = Core.savePanelUiController;
        Print(panel.gameObject.activeSelf
            ? "save panel: " + string.Join(", ", panel.GetComponentsInChildren<UIControlButton>(true).Select(b => $"{b.name} {(b.gameObject.activeSelf ? "shown" : "hidden")}"))
            : "save panel: closed");
        // The pause menu's tabs, as they would show while the save panel is open.
        Print("pause menu: " + string.Join(", ", Object.FindObjectsOfType<UITabsItem>(true).Select(t => $"{t.name} {(panel.gameObject.activeSelf && t.IsAllValid ? "shown" : "hidden")}")));
    }

    // Another mod that a user installed: a plug-in that does nothing, with the given GUID.
    private static void WriteSampleMod(string guid)
    {
        var assembly = new PersistedAssemblyBuilder(new AssemblyName(guid), typeof(object).Assembly);
        var type = assembly.DefineDynamicModule(guid).DefineType("SampleMod", TypeAttributes.Public, typeof(BaseUnityPlugin));
        type.SetCustomAttribute(new CustomAttributeBuilder(typeof(BepInPlugin).GetConstructor(new[] { typeof(string), typeof(string), typeof(string) }),
            new object[] { guid, guid, "1.0.0" }));
        type.DefineDefaultConstructor(MethodAttributes.Public);
        type.CreateType();
        assembly.Save(Path.Combine(Paths.PluginPath, guid + ".dll"));
    }

    private void Print(string line) => output.WriteLine(line);
}
