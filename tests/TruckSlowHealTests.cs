using System;
using System.IO;
using HarmonyLib;
using TruckSlowHeal;
using UnityEngine;
using Xunit;

// The plugin and the engine share statics, so all tests stay in one class and run one at a time.
public class TruckSlowHealTests
{
    private const string ConfigPath = "BepInEx/config/brametia.TruckSlowHeal.cfg";
    private static readonly StringWriter Output = new();
    private static readonly string LoadOutput;
    private static readonly AccessTools.FieldRef<PlayerHealth, int> Health = AccessTools.FieldRefAccess<PlayerHealth, int>("health");
    private static readonly AccessTools.FieldRef<RoomVolumeCheck, bool> InTruck = AccessTools.FieldRefAccess<RoomVolumeCheck, bool>("inTruck");

    // The mod loader loads a plugin once per game.
    static TruckSlowHealTests()
    {
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        Console.SetOut(Output);
        new GameObject("BepInEx_Manager").AddComponent<TruckSlowHealPlugin>();
        LoadOutput = Output.ToString();
    }

    private static string Frames(int count, float seconds = 1f / 60)
    {
        Output.GetStringBuilder().Clear();
        for (int i = 0; i < count; i++) Time.Frame(seconds);
        return Output.ToString();
    }

    private static (PlayerHealth, RoomVolumeCheck) Spawn(int health, int maxHealth, bool inTruck)
    {
        var player = new GameObject("Player");
        var playerHealth = player.AddComponent<PlayerHealth>();
        Health(playerHealth) = health;
        AccessTools.FieldRefAccess<PlayerHealth, int>("maxHealth")(playerHealth) = maxHealth;
        var room = player.AddComponent<RoomVolumeCheck>();
        InTruck(room) = inTruck;
        SemiFunc.LocalPlayer = player;
        return (playerHealth, room);
    }

    private static int Count(string log, string line) => log.Split(line).Length - 1;

    [Fact]
    public void LoadBindsEnableLogAndLogsTheLoadLine()
    {
        Assert.Contains("EnableLog = False", File.ReadAllText(ConfigPath));
        Assert.Contains("每秒回 5% 上限血量，日志=关", LoadOutput);
    }

    [Fact]
    public void HealsFivePercentOfMaxHealthASecondInTheTruck()
    {
        // A fraction built up in an earlier test may add one point.
        // 1.5 a second for 4 s heals 6; a rate not tied to max health, or rounded, misses.
        var (playerHealth, _) = Spawn(10, 30, true);
        Frames(240);
        Assert.InRange(Health(playerHealth), 16, 17);
    }

    [Fact]
    public void DetailedLogThrottlesStatusLinesAndLogsEachHeal()
    {
        var (playerHealth, _) = Spawn(40, 100, true);
        Assert.Equal("", Frames(150));

        TruckSlowHealPlugin.EnableLog.Value = true;
        int before = Health(playerHealth);
        string log = Frames(150);
        TruckSlowHealPlugin.EnableLog.Value = false;
        Assert.InRange(Count(log, "[TruckHeal-Behaviour]"), 1, 2);
        Assert.Equal(Health(playerHealth) - before, Count(log, "[TruckHeal] 回血 +1"));
    }

    [Fact]
    public void NoHealOutsideTheTruckAndTheFractionIsDroppedOnLeaving()
    {
        // A long frame outside would heal 5 if it got past the truck check.
        var (playerHealth, room) = Spawn(40, 100, false);
        Frames(1, 1f);
        Assert.Equal(40, Health(playerHealth));

        // Ten frames build up 0.83; three more after leaving and coming back only 0.25.
        InTruck(room) = true;
        Frames(10);
        InTruck(room) = false;
        Frames(1);
        InTruck(room) = true;
        Frames(3);
        Assert.Equal(40, Health(playerHealth));
    }

    [Fact]
    public void NothingBuildsUpAtFullHealthAndAHealStopsAtMax()
    {
        var (playerHealth, _) = Spawn(100, 100, true);
        Frames(60);
        Health(playerHealth) = 50;
        Frames(1);
        Assert.Equal(50, Health(playerHealth));

        (playerHealth, _) = Spawn(99, 100, true);
        Frames(1, 1f);
        Assert.Equal(100, Health(playerHealth));
    }

    [Fact]
    public void NoLocalPlayerOrNoPlayerHealthHealsNothingAndThrowsNothing()
    {
        SemiFunc.LocalPlayer = null;
        Assert.Equal("", Frames(1));
        SemiFunc.LocalPlayer = new GameObject("Player");
        Assert.Equal("", Frames(1));
    }
}
