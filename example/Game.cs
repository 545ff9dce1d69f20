using BepInEx.Bootstrap;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

// game::: the game's part, played by hand: the network, the lobby's objects, the loader, the company building with its counter, frames and a press of E.
public static class Game
{
    public static Terminal Terminal;
    public static PlayerControllerB Player;
    public static DepositItemsDesk Desk;

    /// <summary>a lobby as the game opens it: the network started, the save named, the local player, the HUD, a terminal
    /// with 1000 credits and three store items, a quota of 300 with 1000 fulfilled, and the round, whose Start runs once
    /// the plug-in is loaded</summary>
    public static void Lobby(bool host = true, string save = "LCSaveFile1")
    {
        SceneManager.LoadScene("SampleSceneRelay", LoadSceneMode.Single);
        if (host) NetworkManager.Singleton.StartHost(); else NetworkManager.Singleton.StartClient();
        var net = Add<GameNetworkManager>("GameNetworkManager");
        net.currentSaveFileName = save; net.isHostingGame = host;
        net.localPlayerController = Player = Add<PlayerControllerB>(host ? "Host" : "Client");
        Player.playerUsername = Player.gameObject.name;
        Add<HUDManager>("HUDManager");
        Terminal = Add<Terminal>("Terminal");
        Terminal.groupCredits = 1000;
        Terminal.buyableItemsList = new[] { Item("Flashlight", 15), Item("Shovel", 30), Item("Jetpack", 700) };
        Terminal.itemSalesPercentages = new[] { 100, 100, 100 };
        var quota = Add<TimeOfDay>("TimeOfDay");
        quota.profitQuota = 300; quota.quotaFulfilled = 1000;
        var round = Add<StartOfRound>("StartOfRound");
        round.collidersAndRoomMaskAndDefault = 1 | 1 << 8 | 1 << 11;   // Default, Room and Colliders
        round.propsContainer = new GameObject("Props").transform;
        round.shipDoorNode = new GameObject("ShipDoor").transform;
        round.shipDoorNode.position = new Vector3(30, 0, 0);
        Chainloader.Load(typeof(QuotaRoulette.Plugin).Assembly);
        Time.RunFrame();
    }

    /// <summary>the company building, loaded beside the lobby: a floor, crates where asked, and the counter with its
    /// trigger and audio; frames run until the wheel stands, and its trigger comes back (null if none stood up)</summary>
    public static InteractTrigger Company(params Vector3[] crates)
    {
        SceneManager.LoadScene("CompanyBuilding", LoadSceneMode.Additive);
        Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(60, 1, 60));
        foreach (var c in crates) Box("Crate", c, new Vector3(1, 2, 1));
        var counter = Box("DepositCounter", new Vector3(0, 0.6f, 0), new Vector3(1, 1.2f, 3));
        Desk = counter.AddComponent<DepositItemsDesk>();
        var trigger = counter.AddComponent<BoxCollider>();
        trigger.isTrigger = true; trigger.center = new Vector3(0, 0.7f, 0); trigger.size = new Vector3(1.5f, 1f, 3f);
        Desk.triggerCollider = trigger;
        Desk.deskAudio = counter.AddComponent<AudioSource>();
        Desk.currentMood = new CompanyMood { attackSFX = new[] { AudioClip.Create("Growl", 2205, 1, 22050, false) } };
        InteractTrigger wheel = null;
        for (int i = 0; i < 300 && wheel == null; i++) { Time.RunFrame(); wheel = Object.FindObjectOfType<InteractTrigger>(); }
        return wheel;
    }

    public static void PressE(InteractTrigger trigger) => trigger.Interact(Player.transform);

    public static void Frames(float seconds) { for (float t = 0; t < seconds; t += 0.02f) Time.RunFrame(0.02f); }

    static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    static GameObject Box(string name, Vector3 at, Vector3 size)
    {
        var go = new GameObject(name) { layer = 8 };
        go.transform.position = at;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static Item Item(string name, int price)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<NetworkObject>(); prefab.AddComponent<GrabbableObject>();
        return new Item { itemName = name, creditsWorth = price, spawnPrefab = prefab };
    }
}
