/*
 * Draws the current boss's posture value and internal injury as two numbers on a screen-space
 * canvas of its own. Init binds the feature switch and builds two HPNumber entries, each with its
 * own show, position, font size and colour settings. Once Active is set, LateUpdate reads the
 * boss's PostureSystem through GameCore each frame and hands both values to the entries, which
 * hide themselves when given null. The canvas is created on the first frame that passes the HUD
 * and cover checks and is kept across scenes until Destroy removes it. Any exception turns the
 * feature off for the rest of the session through the failed flag.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using NineSolsQoL.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NineSolsQoL.Features.Hud.BossHPNumbers;

/// <summary>
/// The boss's HP, and optionally its internal injury, as numbers next to its bar. Only while the game
/// shows the boss bar and its own HUD and no black cover is shown.
/// </summary>
internal static class BossHPNumbersFeature
{
    /// <summary>
    /// Set outside this file; while it is false, LateUpdate does nothing, not even hide an existing
    /// canvas.
    /// </summary>
    public static bool Active;

    public static ConfigEntry<bool> Enabled = null!;

    private static readonly Color InternalInjuryColor = new(0.5f, 1f, 1f);

    public static void Init(ConfigFile config)
    {
        var section = new ConfigSection(config, "BossHPNumbers", "--------- HUD ---------", "Boss HP numbers");
        Enabled = section.Bind("Enabled", true, "Show the boss's HP, and optionally its internal injury, as numbers while the game shows the boss bar" +
                   " and its HUD. Off: no numbers, as in the game");
        // The defaults put the HP number at x 950 and the internal number at x 1030 of the
        // 1920-wide reference, both 99 pixels up; the internal one starts switched off.
        bossHP = new(section, "BossHP", "the boss's HP", true, new Vector2(950, 99), Color.white);
        bossInternal = new(section, "BossInternalHP", "the boss's internal injury (the HP it regains over time unless a talisman explosion cashes it in)",
            false, new Vector2(1030, 99), InternalInjuryColor);
        DebugTools.AddDumpSection(Describe);
    }

    public static void LateUpdate()
    {
        // Nothing in this file clears failed, so after an error the feature stays off.
        if (!Active || failed) return;
        try
        {
            // With the switch off, core stays null, so the same branch hides the canvas instead of
            // leaving the last numbers on screen.
            var core = Enabled.Value ? GameAccess.CoreInLevel() : null;
            if (core == null || !HudShown() || CoverShown())
            {
                Hide();
                return;
            }
            // Built only after every check has passed, so no canvas exists until a frame in a
            // level with the HUD showing.
            if (root == null) CreateRoot();
            if (!root!.activeSelf) root.SetActive(true);

            var posture = BossPosture(core);
            // A null posture hides both numbers but leaves the canvas active; the cast drops any
            // fraction of the internal injury, so 12.9 shows as 12.
            bossHP.Show(posture != null ? posture.GetPostureValue() : null);
            bossInternal.Show(posture != null ? (int)posture.InternalInjury : null);
        }
        catch (Exception e)
        {
            // Set before Hide, so a throw from Hide, which is swallowed below, still leaves the
            // feature off.
            failed = true;
            Log.Error($"BossHPNumbers is off until the game restarts, after an error: {e}");
            try { Hide(); } catch (Exception) { }
        }
    }

    private static void Hide()
    {
        if (root != null && root.activeSelf) root.SetActive(false);
    }

    public static void Destroy()
    {
        if (root != null) UnityEngine.Object.Destroy(root);
        root = null;
    }

    private static bool HudShown()
    {
        if (!SingletonBehaviour<UIManager>.IsAvailable()) return false;
        var vote = SingletonBehaviour<UIManager>.Instance.playerInGameUIDisplayVote;
        // A missing vote counts as a hidden HUD.
        return vote != null && vote.Result;
    }

    private static bool CoverShown()
    {
        if (!SingletonBehaviour<ApplicationUIGroupManager>.IsAvailable()) return false;
        var cover = SingletonBehaviour<ApplicationUIGroupManager>.Instance.blackCover;
        // The cover counts only while it is active and its alpha is above 0.01; a cover that is
        // active but nearly transparent leaves the numbers up.
        return cover != null && cover.gameObject.activeInHierarchy && cover.color.a > 0.01f;
    }

    /// <summary>The boss's posture bar, only while UIBossHP has one and it applies (see below).</summary>
    private static PostureSystem? BossPosture(GameCore core)
    {
        var boss = core.monsterHpUI != null ? core.monsterHpUI.CurrentBossHP : null;
        var posture = boss != null ? boss.bindingPosture : null;
        if (posture == null) return null;

        // No numbers while the boss is in a phase change that does not use the angry loop.
        var monster = posture.BindMonster;
        // A phase change that uses the angry loop keeps the numbers; any other
        // BossPhaseChangeState hides them.
        if (monster != null && monster.currentMonsterState is BossPhaseChangeState phaseChange && !phaseChange.UseLoopAngry) return null;

        return posture;
    }

    private static void CreateRoot()
    {
        root = new("NineSolsQoL BossHPNumbers");
        // Kept across scene loads, so this one canvas lives until Destroy, which resets root so
        // that a later frame builds a new one.
        UnityEngine.Object.DontDestroyOnLoad(root);
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var scaler = root.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920, 1080);
        // Scaling follows height only: at 3840x2160 everything doubles, and at 2560x1080 the scale
        // stays 1, so the numbers keep their offset from the bottom centre.
        scaler.matchWidthOrHeight = 1f;
        bossHP.Create(root.transform);
        bossInternal.Create(root.transform);
        RCGLifeCycle.DontDestroyForever(root);
    }

    private static IEnumerable<string> Describe(GameCore core)
    {
        var posture = BossPosture(core);
        return new[]
        {
            $"BossHPNumbers: enabled={Enabled.Value} active={Active} failed={failed} hudShown={HudShown()} " +
            $"canvas={(root == null ? "none" : root.activeSelf ? "shown" : "hidden")} " +
            $"boss={(posture != null ? $"{posture.GetPostureValue()}/{posture.MaxPostureValue} internal={posture.InternalInjury}" : "no bar")}",
        };
    }

    private static GameObject? root;
    private static bool failed;

    /// <summary>
    /// Assigned in Init, so LateUpdate, CreateRoot and Describe need Init to have run first.
    /// </summary>
    private static HPNumber bossHP = null!;
    private static HPNumber bossInternal = null!;
}

// One number on the HUD, with its own settings; positions are in pixels of a 1920x1080 screen.
internal sealed class HPNumber
{
    private static readonly Vector2 BottomCentre = new(0.5f, 0f);
    /// <summary>
    /// Half the reference width; subtracting it turns a position measured from the bottom-left
    /// corner into an offset from the bottom-centre anchor.
    /// </summary>
    private static readonly Vector2 ReferenceCentre = new(1920 / 2f, 0f);

    private readonly string key;
    private readonly ConfigEntry<bool> show;
    private readonly ConfigEntry<Vector2> position;
    private readonly ConfigEntry<int> fontSize;
    private readonly ConfigEntry<Color> color;
    private TextMeshProUGUI? text;
    private int shown;

    public HPNumber(ConfigSection section, string key, string what, bool on, Vector2 at, Color tint)
    {
        this.key = key;
        // Setting keys derive from key, so BossHP gives BossHP, BossHPPosition, BossHPFontSize and
        // BossHPColor.
        show = section.Bind(key, on, "Show " + what);
        position = section.Bind(key + "Position", at,
            "Where the number starts (its left end, vertically centred), in pixels from the bottom-left corner of a 1920x1080 screen; other resolutions scale it");
        fontSize = section.Bind(key + "FontSize", 19, "Font size", new AcceptableValueRange<int>(8, 72));
        color = section.Bind(key + "Color", tint, "Colour");
    }

    public void Create(Transform canvas)
    {
        var go = new GameObject(key, typeof(RectTransform));
        go.transform.SetParent(canvas, false);
        text = go.AddComponent<TextMeshProUGUI>();
        text.raycastTarget = false;
        text.enableWordWrapping = false;
        text.alignment = TextAlignmentOptions.MidlineLeft;
        // Anchored to the bottom centre; the configured position is offset from it.
        var rect = text.rectTransform;
        rect.anchorMin = BottomCentre;
        rect.anchorMax = BottomCentre;
        // Pivot at the left middle, so the configured point is the text's left end, vertically
        // centred, as the position setting describes.
        rect.pivot = new Vector2(0f, 0.5f);
        rect.sizeDelta = new Vector2(300f, 100f);
        // So the first Show with any other value sets the text.
        shown = int.MinValue;
        go.SetActive(false);
    }

    public void Show(int? value)
    {
        if (text == null) return;
        bool shouldShow = value.HasValue && show.Value;
        if (text.gameObject.activeSelf != shouldShow) text.gameObject.SetActive(shouldShow);
        if (!shouldShow) return;

        // Text is rebuilt only when the number changes, while position, size and colour are
        // reapplied every frame, so setting edits show at once.
        if (value!.Value != shown)
        {
            shown = value.Value;
            text.SetText("{0}", shown); // no per-frame allocation
        }
        var rect = text.rectTransform;
        // Example: the default (950, 99) minus (960, 0) gives (-10, 99), ten reference pixels left
        // of the centre and 99 up.
        var wanted = position.Value - ReferenceCentre;
        if (rect.anchoredPosition != wanted) rect.anchoredPosition = wanted;
        text.fontSize = fontSize.Value;
        text.color = color.Value;
    }
}
