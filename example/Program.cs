// The start plays the host's part: it loads the plugin as the mod loader does, then plays frames
// at 60 a second with a local player in the truck. Arguments: HEALTH MAX SECONDS.
using System;
using HarmonyLib;
using TruckSlowHeal;
using UnityEngine;

var (health, maxHealth, seconds) = args.Length == 3 ? (int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2])) : (40, 100, 3);

new GameObject("BepInEx_Manager").AddComponent<TruckSlowHealPlugin>();
// Before a level loads there is no local player.
Time.Frame(1f / 60);

var player = new GameObject("Player");
var playerHealth = player.AddComponent<PlayerHealth>();
var healthRef = AccessTools.FieldRefAccess<PlayerHealth, int>("health");
healthRef(playerHealth) = health;
AccessTools.FieldRefAccess<PlayerHealth, int>("maxHealth")(playerHealth) = maxHealth;
var room = player.AddComponent<RoomVolumeCheck>();
SemiFunc.LocalPlayer = player;

for (int second = 1; second <= seconds + 1; second++)
{
    // The last second is spent outside the truck.
    bool inTruck = AccessTools.FieldRefAccess<RoomVolumeCheck, bool>("inTruck")(room) = second <= seconds;
    for (int frame = 0; frame < 60; frame++) Time.Frame(1f / 60);
    Console.WriteLine($"{second} s, {(inTruck ? "in" : "out of")} the truck: HP {healthRef(playerHealth)}/{maxHealth}");
}
