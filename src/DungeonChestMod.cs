/*
 * Adds an admin-placed dungeon chest to Valheim that refills itself on a timer. Chest prefabs are
 * loaded from an embedded asset bundle, given DungeonChestComponent, and registered with
 * ZNetScene. Debug-mode players can then add them to the Hammer with a console command and place
 * them. On first load the owner is asked for a config string naming the refill delay and the items
 * to add. After a player opens the chest, the owner's periodic check restocks it once that delay
 * has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using HarmonyLib;
using BepInEx;
using UnityEngine.UI;

namespace ValheimMods
{
    [BepInPlugin(GUID, PluginName, PluginVersion)]
    public class DungeonChestMod : BaseUnityPlugin
    {
        private const string GUID = "DungeonChestMod";
        private const string PluginName = "DungeonChestMod";
        private const string PluginVersion = "1.0.0";

        private static AssetBundle asset;

        /// <summary>
        /// The five chest prefabs loaded by InitChests; they are registered with every ZNetScene
        /// and offered by the console command.
        /// </summary>
        private static readonly List<GameObject> Chests = new();

        private class DungeonChestComponent : MonoBehaviour, TextReceiver
        {
            private ZNetView _znv;
            private Container _container;
            /// <summary>
            /// These values live in the chest's ZDO rather than in fields, so they stay with the
            /// world object and outlast a reload of the component.
            /// </summary>
            bool Initialized { get => _znv.m_zdo.GetBool("Initialized", false); set => _znv.m_zdo.Set("Initialized", value); }
            long UpdateTime { get => _znv.m_zdo.GetLong("UpdateTime", 0); set => _znv.m_zdo.Set("UpdateTime", value); }
            int ItemCount { get => _znv.m_zdo.GetInt("ItemCount", 0); set => _znv.m_zdo.Set("ItemCount", value); }
            long LastPickupTime { get => _znv.m_zdo.GetLong("LastPickupTime", 0); set => _znv.m_zdo.Set("LastPickupTime", value); }

            public void Interact()
            {
                _znv.InvokeRPC("Interacted", new object[1]);
            }

            private void Awake()
            {
                _znv = GetComponent<ZNetView>();
                if (!_znv.IsValid()) { return; }
                // Only the first opening after a refill starts the timer; later openings leave
                // LastPickupTime unchanged until PeriodicCheck resets it to zero.
                _znv.Register("Interacted", (long l) =>
                {
                    if (LastPickupTime == 0)
                    {
                        LastPickupTime = (long)EnvMan.instance.m_totalSeconds;
                    }
                });
                _container = GetComponent<Container>();
                if (!Initialized && _znv.IsOwner())
                {
                    // Set before the prompt so that a reloaded chest never asks for its data
                    // again.
                    Initialized = true;
                    TextInput.instance.RequestText(this, "Dungeon Chest Data", 1000);
                }
                // Checks run every 10 seconds, so a refill can come up to about 10 seconds after
                // the delay has run out.
                InvokeRepeating(nameof(PeriodicCheck), 10f, 10f);
            }

            private void PeriodicCheck()
            {
                // With UpdateTime 600 and a first opening at 1000 game seconds, the chest refills
                // at the first check at or after 1600 seconds. Only the owner does this, so peers
                // do not refill it twice.
                if (Initialized && _znv.IsOwner() && LastPickupTime > 0 && (long)EnvMan.instance.m_totalSeconds - LastPickupTime >= UpdateTime)
                {
                    LastPickupTime = 0;
                    FillContainerWithItems();
                    print("[DungeonChestMod] Time to update chest, refilling items");
                }
            }

            /// <summary>
            /// Leaves the config prompt empty.
            /// </summary>
            public string GetText() { return ""; }

            /// <summary>
            /// Expects "delay,name,count,name,count…". For "600, Coins, 50, Amber, 2", spaces are
            /// stripped, giving a delay of 600 and an ItemCount of 2. A bad number throws, which
            /// SetText catches.
            /// </summary>
            private bool InitData(string data)
            {
                var parts = data.Replace(" ", "").Split(',').ToList();
                long updateTime = long.Parse(parts[0]);
                parts.RemoveAt(0);
                // An unpaired name or count is rejected before anything is stored.
                if (parts.Count % 2 != 0) { return false; }
                UpdateTime = updateTime;
                ItemCount = parts.Count / 2;
                LastPickupTime = 0;
                int itemIndex = 1;
                for (int i = 0; i < parts.Count; i += 2)
                {
                    string itemString = parts[i];
                    int itemCount = int.Parse(parts[i + 1]);
                    var prefab = ZNetScene.instance.GetPrefab(itemString);
                    if (!prefab || !prefab.GetComponent<ItemDrop>())
                    {
                        return false;
                    }
                    // The name and count share one key; FillContainerWithItems reads them back
                    // with GetString and GetInt.
                    _znv.m_zdo.Set($"Item_{itemIndex}", itemString);
                    _znv.m_zdo.Set($"Item_{itemIndex}", itemCount);
                    itemIndex++;
                }
                print("[DungeonChestMod] Chest Data Success, adding items");
                FillContainerWithItems();
                return true;
            }

            private void FillContainerWithItems()
            {
                // Clears the chest first, so a refill replaces whatever players left behind
                // instead of adding to it.
                _container.m_inventory.RemoveAll();
                for (int i = 1; i <= ItemCount; i++)
                {
                    string itemString = _znv.m_zdo.GetString($"Item_{i}", "");
                    int itemCount = _znv.m_zdo.GetInt($"Item_{i}", 0);
                    var prefab = ZNetScene.instance.GetPrefab(itemString);
                    // Entries whose prefab no longer resolves to an item are skipped, not treated
                    // as errors.
                    if (prefab && prefab.GetComponent<ItemDrop>())
                    {
                        _container.m_inventory.AddItem(prefab, itemCount);
                    }
                }
            }

            public void SetText(string text)
            {
                try
                {
                    if (!InitData(text))
                    {
                        // A chest whose data is rejected is removed, so no chest is left
                        // unconfigured.
                        ZNetScene.instance.Destroy(gameObject);
                    }
                }
                catch (Exception e)
                {
                    print(e);
                    ZNetScene.instance.Destroy(gameObject);
                }
            }
        }

        [HarmonyPatch(typeof(Container), nameof(Container.Interact))]
        private static class Container_Interact_Patch
        {
            private static void Postfix(Container __instance)
            {
                // Matches on the localization token, not the prefab name, so all five chest sizes
                // are covered.
                if (__instance.m_name == "$kg_DungeonChest")
                {
                    __instance.GetComponent<DungeonChestComponent>().Interact();
                }
            }
        }

        [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.Awake))]
        private static class ZNetScene_Awake_Patch
        {
            private static void Postfix(ZNetScene __instance)
            {
                foreach (var prefab in Chests)
                {
                    __instance.m_prefabs.Add(prefab);
                    // Registers each chest under its name's stable hash so ZNetScene can find it
                    // by hash or by name.
                    __instance.m_namedPrefabs.Add(prefab.name.GetStableHashCode(), prefab);
                }
            }
        }

        [HarmonyPatch(typeof(Terminal), nameof(Terminal.InputText))]
        private static class Terminal_InputText_Patch
        {
            private static bool Prefix(Terminal __instance)
            {
                if (__instance.m_input.text.ToLower() == "dungeonchest" && Player.m_debugMode)
                {
                    __instance.AddString("<color=lime>Adding Dungeon Chest to Hammer</color>");
                    var pieces = ZNetScene.instance.GetPrefab("Hammer").GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces.m_pieces;
                    foreach (var chest in Chests)
                    {
                        if (!pieces.Contains(chest))
                        {
                            pieces.Add(chest);
                        }
                    }
                    // Returning false stops the terminal from handling "dungeonchest" as a normal
                    // command.
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(Player), "PlacePiece")]
        private static class Player_PlacePiece_Patch
        {
            private static bool Prefix(Player __instance, Piece piece)
            {
                if (piece.m_name == "$kg_DungeonChest" && !Player.m_debugMode)
                {
                    // Blocks placement outside debug mode, even if a chest stays in the Hammer's
                    // list.
                    return false;
                }
                return true;
            }
        }

        private void Awake()
        {
            AccessTools.Method(typeof(Localization), "AddWord", new Type[] { typeof(string), typeof(string) }).Invoke(Localization.instance, new object[] { "kg_DungeonChest", "Dungeon Chest" });
            asset = GetAssetBundle("kgdungeonchest");
            InitChests();
            // Patching comes last, so Chests is already filled when the ZNetScene patch runs.
            new Harmony("DungeonChestMod").PatchAll();
        }

        private void InitChests()
        {
            // Loads kg_DungeonChest_2, _4, _6, _8 and _10.
            for (int i = 2; i <= 10; i += 2)
            {
                var chest = asset.LoadAsset<GameObject>($"kg_DungeonChest_{i}");
                // Adding the component to the prefab makes every spawned chest carry it.
                chest.AddComponent<DungeonChestComponent>();
                Chests.Add(chest);
            }
        }

        private static AssetBundle GetAssetBundle(string filename)
        {
            var execAssembly = Assembly.GetExecutingAssembly();
            // Single throws unless exactly one embedded resource ends with the name.
            var resourceName = execAssembly.GetManifestResourceNames().Single(str => str.EndsWith(filename));

            using var stream = execAssembly.GetManifestResourceStream(resourceName);
            return AssetBundle.LoadFromStream(stream);
        }
    }
}
