/*
 * Heals the local player while any RoomVolumeCheck under them has its private inTruck flag set.
 * Awake sets the shared static Log and EnableLog, then creates a hidden, persistent object
 * carrying TruckHealBehaviour. That component is added only after both statics are assigned, so
 * every Update can use them. Each frame the behaviour reads private health fields through Harmony
 * field refs, builds up fractional healing and applies it in whole points.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace TruckSlowHeal
{
    [BepInPlugin("brametia.TruckSlowHeal", "Truck Slow Heal", "0.1.0")]
    public class TruckSlowHealPlugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        private const float HEAL_PERCENT_PER_SECOND = 0.05f; // 每秒回上限血量的 5%
        internal static ConfigEntry<bool> EnableLog;

        private void Awake()
        {
            Log = Logger;
            EnableLog = Config.Bind("General", "EnableLog", false, "输出详细日志（状态和回血记录）");
            var go = new GameObject("TruckSlowHealBehaviour");
            // Hiding the object and marking it DontDestroyOnLoad keeps the behaviour alive across
            // scene loads, so Update keeps running for the whole session.
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            go.AddComponent<TruckHealBehaviour>();
            Log.LogInfo($"[TruckHeal] 卡车内自动缓慢回血已加载（每秒回 {HEAL_PERCENT_PER_SECOND * 100:F0}% 上限血量，日志={(EnableLog.Value ? "开" : "关")}）");
        }

        /// <summary>
        /// The result is a float rate, for example maxHp 100 gives 5.0 per second and maxHp 30
        /// gives 1.5.
        /// </summary>
        internal static float GetHealPerSecond(int maxHp)
        {
            return maxHp * HEAL_PERCENT_PER_SECOND;
        }
    }

    public class TruckHealBehaviour : MonoBehaviour
    {
        private const float LOG_INTERVAL = 2f;
        private float _healAccumulator = 0f;
        private float _lastLogTime = 0f;

        private AccessTools.FieldRef<PlayerHealth, int> _healthRef;
        private AccessTools.FieldRef<PlayerHealth, int> _maxHealthRef;
        private AccessTools.FieldRef<RoomVolumeCheck, bool> _inTruckRef;

        private void EnsureRefs()
        {
            // The field refs are built lazily on the first Update and reused afterwards, because
            // the reflection lookup is done only once.
            if (_healthRef != null) return;
            _healthRef = AccessTools.FieldRefAccess<PlayerHealth, int>("health");
            _maxHealthRef = AccessTools.FieldRefAccess<PlayerHealth, int>("maxHealth");
            _inTruckRef = AccessTools.FieldRefAccess<RoomVolumeCheck, bool>("inTruck");
        }

        private void Update()
        {
            try
            {
                EnsureRefs();
                var player = SemiFunc.PlayerGetLocal();
                if (player == null) { LogStatus("本地玩家为 null"); return; }
                var ph = player.GetComponent<PlayerHealth>();
                if (ph == null) { LogStatus("本地 PlayerHealth 为 null"); return; }

                int health = _healthRef(ph);
                int maxHealth = _maxHealthRef(ph);

                bool inTruck = false;
                int roomVolCount = 0;
                // Passing true also searches inactive children, and a single volume with inTruck
                // set is enough to count as in the truck.
                var volumes = player.GetComponentsInChildren<RoomVolumeCheck>(true);
                if (volumes != null)
                {
                    roomVolCount = volumes.Length;
                    foreach (var vol in volumes)
                    {
                        if (vol == null) continue;
                        if (_inTruckRef(vol)) { inTruck = true; break; }
                    }
                }

                float healPerSecond = TruckSlowHealPlugin.GetHealPerSecond(maxHealth);
                LogStatus($"RoomCheck={roomVolCount} inTruck={inTruck} HP={health}/{maxHealth} 回血={healPerSecond:F2}/s 累积={_healAccumulator:F2}");

                if (!inTruck)
                {
                    // Clearing the fraction here stops leftover partial healing from carrying over
                    // into a later stay in the truck.
                    _healAccumulator = 0f;
                    return;
                }

                if (health >= maxHealth)
                {
                    _healAccumulator = 0f;
                    return;
                }

                // At 5 per second and 60 frames per second, about 0.083 is added each frame, so
                // one point is healed roughly every 12 frames.
                _healAccumulator += Time.deltaTime * healPerSecond;
                if (_healAccumulator >= 1f)
                {
                    // The heal is capped at the missing HP. For example, health 99 of 100 with 1.4
                    // built up heals 1 and keeps 0.4.
                    int healAmount = Mathf.Min((int)_healAccumulator, maxHealth - health);
                    if (healAmount > 0)
                    {
                        _healAccumulator -= healAmount;
                        ph.Heal(healAmount, false);
                        if (TruckSlowHealPlugin.EnableLog.Value) TruckSlowHealPlugin.Log.LogInfo($"[TruckHeal] 回血 +{healAmount}，当前 HP={health + healAmount}/{maxHealth}（速率 {healPerSecond:F2}/s）");
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception skips healing for that frame only, and the next Update tries
                // again.
                TruckSlowHealPlugin.Log.LogError($"[TruckHeal] Behaviour 异常: {e}");
            }
        }

        private void LogStatus(string msg)
        {
            if (!TruckSlowHealPlugin.EnableLog.Value) return;
            // One shared timestamp throttles every status message to at most one per two seconds,
            // whichever message comes first.
            if (Time.time - _lastLogTime < LOG_INTERVAL) return;
            _lastLogTime = Time.time;
            TruckSlowHealPlugin.Log.LogInfo($"[TruckHeal-Behaviour] {msg}");
        }
    }
}
