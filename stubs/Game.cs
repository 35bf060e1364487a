// Stand-in for the host game's classes, with only what the plugin uses. A host here sets the
// private fields the way the plugin reads them.
using UnityEngine;

#pragma warning disable CS0169
public class PlayerHealth : MonoBehaviour
{
    private int health;
    private int maxHealth;

    // The plugin keeps health within max itself.
    public void Heal(int healAmount, bool effect) => health += healAmount;
}

public class RoomVolumeCheck : MonoBehaviour
{
    private bool inTruck;
}

public static class SemiFunc
{
    // Set by the host once the local player has spawned.
    public static GameObject LocalPlayer;

    public static GameObject PlayerGetLocal() => LocalPlayer;
}
