// What the host engine and the scenes would give a job: the engine stand-in set up as the example
// does, and the few blank scene objects a job needs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Stage
{
    // A fresh engine, save folder and save, as at the app's first start.
    public static string begin()
    {
        string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Program.setUp(data);
        EngineLoop.streamingAssetsPath = Path.Combine(data, "StreamingAssets");
        PlayerSave.current = null;
        // Audio's sound object lives for the app's life, and the engine reset above destroyed it.
        Audio.lib = null;
        UnityEngine.Purchasing.StandInStore.Reset();
        UnityEngine.Monetization.Monetization.Reset();
        GooglePlayGames.PlayGamesPlatform.Reset();
        UnityEngine.XR.iOS.UnityARSessionNativeInterface.ResetStandIn();
        // A bird scene holds its bird, found by the scene's name.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (Array.IndexOf(new[] { "Owl", "Crow", "Phoenix", "Icegon", "Dragon_1" }, scene.name) >= 0)
                Placeholders.create<Bird>(scene.name);
        };
        return data;
    }

    public static void frames(int count)
    {
        Program.frames(count);
    }

    // Frames of a twentieth of a second (or the step given) for that long: the levels' rules do not
    // depend on the frame length.
    public static void run(float seconds, float step = 0.05f)
    {
        for (float t = 0; t < seconds; t += step) EngineLoop.RunFrame(step);
    }

    // A .paf holding one timeline per name: each one second long, moving from x 0 to x 1.
    public static byte[] paf(params string[] names)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(Encoding.ASCII.GetBytes("PAF"));
        writer.Write((byte)1);
        writer.Write(names.Length);
        foreach (string name in names)
            writer.Write(Encoding.ASCII.GetBytes(name.PadRight(64, '\0')));
        foreach (string name in names)
        {
            writer.Write(1f);
            writer.Write(0);
            writer.Write(2);
            for (int frame = 0; frame < 2; frame++)
            {
                writer.Write((float)frame); writer.Write(0f); writer.Write(0f);
                writer.Write(0f); writer.Write(0f); writer.Write(0f); writer.Write(1f);
                writer.Write(1f); writer.Write(1f); writer.Write(1f);
                writer.Write((float)frame);
            }
        }
        return stream.ToArray();
    }

    // A blank cage named for its level, with one object per element its LevelBaseNNNN registers: under the
    // cage by the field's name, an item under a parent of its own.
    public static GameObject cage(Type levelBase, int levelNumber, List<GameObject> items)
    {
        var cage = new GameObject("Cage_" + levelNumber);
        cage.AddComponent<LevelContainer>().levelId = levelNumber;
        int id = 0;
        foreach (FieldInfo field in levelBase.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
        {
            if (field.FieldType != typeof(Element)) continue;
            Transform parent = cage.transform;
            if (field.Name.StartsWith("item"))
            {
                parent = new GameObject(field.Name + "Parent").transform;
                parent.SetParent(cage.transform, false);
            }
            var go = new GameObject(field.Name);
            go.transform.SetParent(parent, false);
            go.AddComponent<LevelObjectId>().id = id++;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            if (field.Name.StartsWith("item")) items.Add(go);
        }
        return cage;
    }

    // Level 21 started and run for some frames.
    public static Game level21(int frames = 1)
    {
        begin();
        Game game = level(typeof(LevelBase21), 20);
        Stage.frames(frames);
        return game;
    }

    // A tap on an element, as Game leaves it for the level on the pointer's release: the element
    // focused and hit, then an Up event.
    public static void tap(Action process, Element element)
    {
        element.focused = element.hit = true;
        LevelBase.currentEventType = InteractionEvent.Up;
        process();
        element.focused = element.hit = false;
    }

    // Sets a component's serialized field, public or not, as the scene would hold it.
    public static void set(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    public static T child<T>(Component parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent.transform, false);
        return go.AddComponent<T>();
    }

    // The level's content scene as loaded under the level host: Game, its cage and its placeholders.
    public static Game level(Type levelBase, int levelIndex, byte[] animation = null)
    {
        Game.currentSelectedLevel = levelIndex;
        var items = new List<GameObject>();
        GameObject cage = Stage.cage(levelBase, levelIndex + 1, items);
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        return Placeholders.create<Game>("Game", game =>
        {
            game.cage = cage;
            game.cageAnimation = new TextAsset(animation ?? paf());
            game.inventoryItems = items.ToArray();
            foreach (RectTransform notification in new[] { game.notificationGems, game.notificationNote, game.notificationIngredients })
                child<Text>(notification);
        });
    }
}
