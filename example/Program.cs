// The start: does the host engine's part for the game's first scene, LevelSelect, on the engine
// stand-in, then calls the menu's handlers named on the command line as its buttons would.
// Usage: dotnet run --project example -- [--data FOLDER] [Handler [argument]]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    // The build's scene list: every scene name the code loads.
    public static readonly string[] scenes = buildScenes();

    static string[] buildScenes()
    {
        var names = new List<string> { "LevelSelect", "Ads", AdsScreen.LEVEL_HOST_SCENE, "Level0", "Birds/Owl/Owl", "Birds/Owl/Crow", "Birds/Owl/Phoenix", "Birds/Owl/Icegon", "Birds/Owl/Dragon_1" };
        for (int i = 1; i <= 25; i++) names.Add("Level" + i);
        for (int i = 1000; i <= 1007; i++) names.Add("Level" + i);
        return names.ToArray();
    }

    public static void setUp(string dataFolder)
    {
        EngineLoop.Reset();
        Directory.CreateDirectory(dataFolder);
        EngineLoop.persistentDataPath = dataFolder;
        EngineLoop.buildScenes.Clear();
        EngineLoop.buildScenes.AddRange(scenes);
        EngineLoop.SetScreen(1080, 1920);
    }

    public static void frames(int count)
    {
        for (int i = 0; i < count; i++) EngineLoop.RunFrame();
    }

    // Calls a public handler by name, with its argument converted as a Button's onClick would pass it.
    public static void call(MonoBehaviour target, string handler, string argument)
    {
        MethodInfo method = target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public);
        if (method == null) throw new ArgumentException("No handler " + handler + " on " + target.GetType().Name);
        ParameterInfo[] parameters = method.GetParameters();
        object[] arguments = parameters.Length == 0 ? new object[0] : new[] { Convert.ChangeType(argument, parameters[0].ParameterType) };
        method.Invoke(target, arguments);
    }

    // The few components of the menu scene that the code gets from its objects.
    public static void menuScene(Menu menu)
    {
        foreach (string screen in new[] { "startScreen", "levelSelectScreen", "gameModeScreen", "optionsScreen", "settingsScreen", "moreGamesScreen", "creditsScreen", "noCameraScreen", "buyNoAdsScreen", "notesScreen", "crossPromoScreen", "rateNowScreen" })
            field<GameObject>(menu, screen).AddComponent<CanvasGroup>();
        var buttons = new List<LevelButton>(field<LevelButton[]>(menu, "levelSelectButtons"));
        buttons.Add(field<LevelButton>(menu, "faceLevelSelectButton"));
        foreach (LevelButton button in buttons)
        {
            button.gameObject.AddComponent<Button>();
            button.gameObject.AddComponent<Image>();
        }
        menu.vipPanel.AddComponent<Button>();
        var dialog = new GameObject("dialog");
        dialog.AddComponent<Image>();
        dialog.transform.SetParent(menu.cantPlayFacePanel.transform, false);
    }

    // The menu scene loaded and its Menu made, with what else the caller's scene holds.
    public static Menu openMenu(Action<Menu> scene = null)
    {
        SceneManager.LoadScene("LevelSelect");
        EngineLoop.RunFrame();
        return Placeholders.create<Menu>("Menu", menu =>
        {
            menuScene(menu);
            if (scene != null) scene(menu);
        });
    }

    // The scenes the menu leads to, each with the one component that runs it.
    public static void sceneComponents()
    {
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "Ads") Placeholders.create<AdsScreen>("AdsScreen");
            if (scene.name == AdsScreen.LEVEL_HOST_SCENE) Placeholders.create<LoadCurrentLevelOnStart>("LevelHost");
            if (scene.name == "Level0") Placeholders.create<TreeLevelUi>("TreeLevelUi");
        };
    }

    public static T field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(owner);
    }

    public static int Main(string[] args)
    {
        int next = 0;
        string data = Path.Combine(Path.GetTempPath(), "game-data");
        if (args.Length >= 2 && args[0] == "--data")
        {
            data = args[1];
            next = 2;
        }
        setUp(data);
        sceneComponents();
        Menu menu = openMenu();
        frames(60);

        while (next < args.Length)
        {
            string handler = args[next++];
            MethodInfo method = typeof(Menu).GetMethod(handler, BindingFlags.Instance | BindingFlags.Public);
            string argument = method != null && method.GetParameters().Length == 1 && next < args.Length ? args[next++] : null;
            Debug.Log("> " + handler + (argument == null ? "" : " " + argument));
            call(menu, handler, argument);
            frames(240);
        }

        Console.WriteLine("Active scene: " + SceneManager.GetActiveScene().name);
        PlayerSave save = PlayerSave.current;
        Console.WriteLine("Save file: " + Path.Combine(data, PlayerSave.SAVE_FILE_NAME));
        Console.WriteLine("Mode: " + save.gameMode + ", music: " + save.musicEnabled + ", sound: " + save.soundEnabled + ", quality: " + (GraphicsQualityLevel)save.qualityLevel
            + ", VIP: " + save.vipUnlocked + ", no ads: " + save.noAdsUnlocked + ", levels finished: " + Array.FindAll(save.levelsFinished, b => b != 0).Length + ", gems: " + PlayerSave.getCollectedGemCount());
        return 0;
    }
}
