// Game::: stand-in for the game's own classes that the plug-in reads and patches: the fields it reads, each singleton's
// Instance (set in Awake, as the game does), and methods doing their plain work. The methods that the plug-in's joins
// patch are NoInlining, so the patches take.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;

namespace GameNetcodeStuff
{
    public sealed class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername = "Player";
        public Sprite grabItemIcon;
    }
}

public sealed class Item
{
    public string itemName;
    public GameObject spawnPrefab;
    public int creditsWorth;
}

public sealed class Terminal : NetworkBehaviour
{
    public int groupCredits, numberOfItemsInDropship;
    public Item[] buyableItemsList;
    public int[] itemSalesPercentages;

    public void SyncGroupCreditsClientRpc(int newGroupCredits, int numItemsInShip) { groupCredits = newGroupCredits; numberOfItemsInDropship = numItemsInShip; }

    /// <summary>the day's listing: now and then an item goes 10 to 50% off, the rest are at full price (100)</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetItemSales()
    {
        for (int i = 0; i < itemSalesPercentages.Length; i++)
            itemSalesPercentages[i] = UnityEngine.Random.Range(0, 5) == 0 ? 100 - 10 * UnityEngine.Random.Range(1, 6) : 100;
    }
}

public sealed class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance;
    public int quotaFulfilled, profitQuota, timesFulfilledQuota;
    void Awake() => Instance = this;
}

public sealed class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public Transform propsContainer, shipDoorNode, elevatorTransform;
    public int collidersAndRoomMaskAndDefault;
    void Awake() => Instance = this;
    // the round's own setup isn't stood in for: the engine calls this once, and the plug-in's join hangs on it
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { }
}

public sealed class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public PlayerControllerB localPlayerController;
    public string currentSaveFileName = "LCSaveFile1";
    public bool isHostingGame;
    void Awake() => Instance = this;

    /// <summary>the host writes the game's progress to its save</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveGame()
    {
        if (isHostingGame && TimeOfDay.Instance != null) ES3.Save("QuotasPassed", TimeOfDay.Instance.timesFulfilledQuota, currentSaveFileName);
    }

    /// <summary>a fired crew starts the save over</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetSavedGameValues()
    {
        if (isHostingGame) ES3.Save("QuotasPassed", 0, currentSaveFileName);
    }
}

public sealed class CompanyMood
{
    public AudioClip[] attackSFX;
}

public sealed class DepositItemsDesk : NetworkBehaviour
{
    public Collider triggerCollider;
    public AudioSource deskAudio;
    public CompanyMood currentMood;

    /// <summary>the counter lashes out: one of its mood's attack sounds on its own audio</summary>
    public void MakeLoudNoise(int noiseID) => deskAudio.PlayOneShot(currentMood.attackSFX[UnityEngine.Random.Range(0, currentMood.attackSFX.Length)], 1f);
}

public sealed class ItemDropship : NetworkBehaviour { }

public sealed class GrabbableObject : NetworkBehaviour
{
    public float fallTime;
}

public sealed class InteractEvent : UnityEvent<PlayerControllerB> { }

/// <summary>what the player aims at and presses E on; its events start null, as a trigger added in code has them</summary>
public sealed class InteractTrigger : NetworkBehaviour
{
    public string hoverTip, disabledHoverTip;
    public Sprite hoverIcon;
    public bool interactable, oneHandedItemAllowed, twoHandedItemAllowed, holdInteraction, interactCooldown;
    public float cooldownTime;
    public InteractEvent onInteract;

    /// <summary>E pressed on it: only while it's interactable</summary>
    public void Interact(Transform playerTransform) { if (interactable) onInteract?.Invoke(playerTransform.GetComponent<PlayerControllerB>()); }
}

public sealed class ScanNodeProperties : MonoBehaviour
{
    public string headerText, subText;
    public int nodeType, minRange, maxRange;
    public bool requiresLineOfSight;
}

public enum ScreenShakeType { Big }

public sealed class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;
    public readonly List<string> ChatMessageHistory = new List<string>();
    void Awake() => Instance = this;

    public void DisplayTip(string headerText, string bodyText, bool isWarning = false) => Console.WriteLine($"[tip{(isWarning ? " !" : "")}] {headerText}: {bodyText}");
    public void ShakeCamera(ScreenShakeType shakeType) => Console.WriteLine($"[camera shake] {shakeType}");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddTextToChatOnServer(string chatMessage, int playerId = -1) => ChatMessageHistory.Add(chatMessage);
}
