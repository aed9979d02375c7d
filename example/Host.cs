/*
 * Builds a small game scene and loads the plug-in onto it, then turns typed commands into game
 * actions. Start calls Build first, which creates the canvas, crafting panel, forge, player and
 * three items with their forge recipes, and only then adds the plug-in component. Run takes the
 * first word of a line as the action and the second as its argument, and hands any unmatched line
 * to the game console. Every command ends with Frame, which updates the recipe view and prints
 * what changed. Quit clears static and Harmony state that would otherwise outlive the host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using ForesightForge;
using ForgeOracle.Plugin;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ForgeOracle.Example
{
    /// <summary>
    /// The host's part: a small world with the player "Astrid" at a Forge of Potential, the plug-in
    /// loaded as BepInEx loads it, and one game frame after each command.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Harmony owner id of the roll patch, so Quit can remove exactly that patch with
        /// UnpatchSelf.
        /// </summary>
        public const string RollPatchOwner = "example.luckyforge";

        public Player Player { get; private set; }
        public InventoryGui Gui { get; private set; }
        public CraftingStation Forge { get; private set; }
        public Terminal Console { get; } = new Terminal();
        public GameObject Loader { get; private set; }

        private readonly List<Recipe> _recipes = new List<Recipe>();

        public static Host Start()
        {
            var host = new Host();
            // Build runs before the plug-in is added, so the GUI, forge and player already exist
            // when the plug-in wakes.
            host.Build();
            // BepInEx puts each plug-in on a GameObject of its own; AddComponent runs its Awake.
            host.Loader = new GameObject("BepInEx_Manager");
            host.Loader.AddComponent<ForgeOracleClientPlugin>();
            return host;
        }

        private void Build()
        {
            Localization.instance.SetLanguage("English");
            // Keys carry no leading "$", while the item tokens set in Prefab do, such as
            // "$item_sword_iron".
            foreach (var (key, word) in Words) Localization.instance.AddWord(key, word);

            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var crafting = Rect("Crafting", canvas.transform, new Vector2(300f, 900f), new Vector2(560f, 600f));
            var description = Rect("RecipeDescription", crafting, Vector2.zero, new Vector2(520f, 200f))
                .gameObject.AddComponent<TextMeshProUGUI>();
            description.font = new TMP_FontAsset { characters = "▲✖▼■»×«=?·+-" };

            var button = Rect("CraftButton", crafting, Vector2.zero, new Vector2(160f, 40f)).gameObject;
            button.AddComponent<UITooltip>().m_tooltipPrefab = new GameObject("InventoryTooltip");
            // Sound records its object's name when it wakes, and Frame prints those names as the
            // "sound" rows.
            var sfx = new GameObject("sfx_gui_button");
            sfx.AddComponent<Sound>();
            button.AddComponent<ButtonSfx>().m_sfxPrefab = sfx;

            Gui = new GameObject("InventoryGui", typeof(RectTransform)).AddComponent<InventoryGui>();
            Gui.m_crafting = crafting;
            Gui.m_recipeDecription = description;
            Gui.m_craftButton = button.AddComponent<Button>();
            // The "click craft" command invokes this listener through the button.
            Gui.m_craftButton.onClick.AddListener(Gui.OnCraftPressed);

            Forge = new GameObject("piece_forge_potential").AddComponent<CraftingStation>();
            Forge.m_name = "$piece_forgeofpotential";
            Forge.m_upgrader = true;

            Player = new GameObject("Player").AddComponent<Player>();
            Player.m_playerName = "Astrid";
            Player.m_localPlayer = Player;

            // With these chances and the vanilla failure model, UpgradeRules.Outcome makes a roll
            // below 0.6 a success and a roll of 0.9 or more (1 - 0.1) a destroyed item, and every
            // other roll changes nothing.
            var idol = Prefab("IdolOfPotential", "$item_idol", 1);
            idol.m_itemData.m_shared.m_upgradeChance = 0.6f;
            idol.m_itemData.m_shared.m_breakChance = 0.1f;
            idol.m_itemData.m_shared.m_breakReturnIngreientsAmount = 0.5f;
            // Wood's name does not start with "Idol", so a recipe using it has no upgrader
            // resource.
            var wood = Prefab("Wood", "$item_wood", 1);

            // Sword at quality 2 of 4 and buckler at 1 of 3 upgrade with the idol; the knife's
            // recipe uses only wood.
            Item(Prefab("SwordIron", "$item_sword_iron", 4), idol, 2);
            Item(Prefab("ShieldBronzeBuckler", "$item_shield_bronze", 3), idol, 1);
            Item(Prefab("KnifeFlint", "$item_knife_flint", 3), wood, 1);

            Approach();
            // The sound prefab woke when it was made; that played nothing.
            Sound.Played.Clear();
        }

        private static readonly (string, string)[] Words =
        {
            ("item_sword_iron", "Iron sword"), ("item_sword_iron_description", "A sturdy blade of iron."),
            ("item_shield_bronze", "Bronze buckler"), ("item_shield_bronze_description", "A small bronze shield."),
            ("item_knife_flint", "Flint knife"), ("item_knife_flint_description", "A sharp flint edge."),
            ("msg_upgrade_success", "Upgrade succeeded"), ("msg_upgrade_nochange", "Nothing happened"),
            ("msg_upgrade_broken", "The item was destroyed"), ("msg_upgrade_downgrade", "The item lost a level"),
        };

        private static RectTransform Rect(string name, Transform parent, Vector2 position, Vector2 size)
        {
            // The cast holds because the object is created with a RectTransform; SetParent with
            // false keeps the position and size local to the parent.
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        private static ItemDrop Prefab(string name, string token, int maxQuality)
        {
            // The description token is the name token plus "_description", which matches the Words
            // entries.
            var prefab = new GameObject(name).AddComponent<ItemDrop>();
            prefab.m_itemData.m_shared.m_name = token;
            prefab.m_itemData.m_shared.m_description = token + "_description";
            prefab.m_itemData.m_shared.m_maxQuality = maxQuality;
            prefab.m_itemData.m_shared.m_icons = new[] { new Sprite { name = name + "_icon" } };
            return prefab;
        }

        // One copy of the item in the inventory, and the forge recipe that upgrades it with the
        // given resource; an idol is flagged as the upgrader resource.
        private void Item(ItemDrop prefab, ItemDrop resource, int quality)
        {
            // The inventory item shares the prefab's m_shared object, and Select finds it again by
            // that reference.
            Player.GetInventory().AddItem(new ItemDrop.ItemData { m_shared = prefab.m_itemData.m_shared, m_quality = quality });
            var requirement = new Piece.Requirement { m_resItem = resource, m_upgraderResource = resource.name.StartsWith("Idol") };
            _recipes.Add(new Recipe { name = "Recipe_" + prefab.name, m_item = prefab, m_resources = new[] { requirement } });
        }

        private void Approach()
        {
            // "leave" clears only the station, so the GUI can stay visible while the player is
            // away from the forge.
            Player.m_currentStation = Forge;
            Gui.Show();
        }

        public void Run(string line)
        {
            // Program passes only trimmed, non-empty lines, so words always has a first entry.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string argument = words.Length > 1 ? words[1] : string.Empty;
            switch (words[0])
            {
                case "select": Select(argument); break;
                case "key": Input.Press(Enum.Parse<KeyCode>(argument, true)); break;
                case "click": Click(argument); break;
                // Reads the two numbers directly, for example "drag 40 -20" moves by (40, -20).
                case "drag": Drag(float.Parse(words[1]), float.Parse(words[2])); break;
                case "leave": Player.m_currentStation = null; break;
                case "approach": Approach(); break;
                case "close": Gui.Hide(); break;
                case "language": Localization.instance.SetLanguage(argument); break;
                // These cases match only their exact argument; "load" or "patch" with any other
                // argument falls through to the console.
                case "load" when argument == "foresightforge":
                    new GameObject("ForesightForge").AddComponent<ForesightForgePlugin>();
                    break;
                case "patch" when argument == "roll":
                    // ForgeEnvironment.Detect lists this postfix as a foreign roll patch when its
                    // owner differs from the id it is given, adds an Error issue and picks
                    // ModifiedRollProvider.
                    new Harmony(RollPatchOwner).Patch(AccessTools.Method(typeof(Player), nameof(Player.GetItemUpgradeChance)),
                        postfix: new HarmonyMethod(typeof(Host), nameof(LuckyRoll)));
                    break;
                default: Console.TryRunCommand(line); break;
            }

            // Every command gets a frame, including lines handled by the console.
            Frame();
        }

        public void Quit()
        {
            // The plug-in list, console commands and Harmony patches are static, so they are
            // cleared here and not left behind.
            UnityEngine.Object.Destroy(Loader);
            new Harmony(RollPatchOwner).UnpatchSelf();
            new Harmony(ForesightForgePlugin.Guid).UnpatchSelf();
            Chainloader.PluginInfos.Clear();
            Terminal.commands.Clear();
        }

        // Another mod's roll patch: it lowers every roll a little.
        private static void LuckyRoll(ref float __result) => __result = Mathf.Max(0f, __result - 0.1f);

        private void Select(string prefab)
        {
            // The match ignores case, so "select swordiron" finds the SwordIron recipe; an empty
            // argument clears the selection without a message.
            var recipe = _recipes.FirstOrDefault(r => string.Equals(r.m_item.name, prefab, StringComparison.OrdinalIgnoreCase));
            var item = recipe == null ? null
                : Player.GetInventory().m_inventory.FirstOrDefault(i => i.m_shared == recipe.m_item.m_itemData.m_shared);
            if (prefab.Length > 0 && item == null) System.Console.WriteLine("No item " + prefab + " to select.");
            // A recipe is kept only when an item for it was found, so a failed lookup clears both
            // parts.
            Gui.m_selectedRecipe = new InventoryGui.RecipeDataPair(item == null ? null : recipe, item);
        }

        /// <summary>
        /// Found by name on each use, so it is null whenever the crafting rect has no child of that
        /// name.
        /// </summary>
        public Transform Panel => Gui.m_crafting.Find("ForgeOracle_Panel");

        private void Click(string what)
        {
            // "craft" picks the game's button, "expand" the footer's Expand button, and any other
            // word the Mode button; a missing panel or footer gives null and the message below.
            var button = what == "craft" ? Gui.m_craftButton
                : Panel?.Find("Footer")?.Find(what == "expand" ? "Expand" : "Mode")?.GetComponent<Button>();
            if (button == null) System.Console.WriteLine("No " + what + " button on screen.");
            else button.onClick.Invoke();
        }

        private void Drag(float dx, float dy)
        {
            var title = Panel?.Find("Header")?.Find("Title");
            var data = new PointerEventData { delta = new Vector2(dx, dy) };
            // Each drag handler on the title must also implement the begin and end interfaces,
            // because the casts below require them.
            foreach (var handler in title == null ? new IDragHandler[0] : title.GetComponents<IDragHandler>())
            {
                ((IBeginDragHandler)handler).OnBeginDrag(data);
                handler.OnDrag(data);
                ((IEndDragHandler)handler).OnEndDrag(data);
            }
        }

        // One frame of the game, then what is on screen, without the text's markup.
        private void Frame()
        {
            // The update runs before Input.EndFrame, inside the same frame as any key pressed by
            // the command.
            if (Gui.IsVisible()) Gui.UpdateRecipe(Player, 0.02f);
            Input.EndFrame();

            // The recipe text is printed only while the GUI is visible and the description is
            // enabled.
            if (Gui.IsVisible() && Gui.m_recipeDecription.enabled) Print("recipe", Gui.m_recipeDecription.text);
            var panel = Panel;
            if (Gui.IsVisible() && panel != null && panel.gameObject.activeSelf)
            {
                var rect = (RectTransform)panel;
                // Rounded to whole numbers, so the row stays short and the pivot shows which side
                // the panel is anchored to.
                Print("panel", $"at ({rect.anchoredPosition.x:0}, {rect.anchoredPosition.y:0}), pivot x {rect.pivot.x:0}");
                // Only active texts are printed, because inactive children are excluded.
                foreach (var text in panel.GetComponentsInChildren<TMP_Text>(false)) Print("panel", text.text);
                var tooltip = panel.Find("Footer")?.Find("Mode")?.GetComponent<UITooltip>();
                // An empty tooltip text prints no row.
                if (tooltip != null && tooltip.m_text.Length > 0) Print("tooltip", tooltip.m_text);
            }
            foreach (string message in MessageHud.instance.m_messages) Print("hud", message);
            // Messages and sounds are cleared after printing, so each frame shows only what is
            // new.
            MessageHud.instance.m_messages.Clear();
            foreach (string sound in Sound.Played) Print("sound", sound);
            Sound.Played.Clear();
        }

        private static void Print(string where, string text)
        {
            // Removes every tag, for example "<b>Lost</b>" becomes "Lost", then prints each line
            // after a label padded to seven characters, such as "hud    | ".
            foreach (string row in Regex.Replace(text, "<[^>]+>", string.Empty).Split('\n'))
            {
                System.Console.WriteLine("  " + where.PadRight(7) + "| " + row);
            }
        }
    }

    /// <summary>
    /// The game's sound effect: an instance plays its sound when it wakes.
    /// </summary>
    public sealed class Sound : MonoBehaviour
    {
        /// <summary>
        /// Shared by every instance; Build clears it once the sound prefab has woken.
        /// </summary>
        public static readonly List<string> Played = new List<string>();

        private void Awake() => Played.Add(name);
    }
}
