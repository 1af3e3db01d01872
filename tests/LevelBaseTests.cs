/*
 * Drives the shared level host through Level21 (LevelBase21, aliased as L) to check element
 * registration, animation play and offset, the inventory, gem pickup, gems and notes restored from
 * the save, and finishLevel routing. Each test first builds a fresh level through Stage. It then
 * sets LevelBase statics or the save directly and runs frames or simulated seconds so the level's
 * own update code acts. Progress is checked on disk through saved, so a passing assert shows the
 * value was written and not just held in PlayerSave.current.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using L = LevelBase21;

public class LevelBaseTests
{
    /// <summary>
    /// Reads the whole save file on each call and returns one byte; the finishLevel theory shows
    /// levelsFinished at offset 16 plus the level index.
    /// </summary>
    static byte saved(int offset) => File.ReadAllBytes(Path.Combine(Application.persistentDataPath, PlayerSave.SAVE_FILE_NAME))[offset];

    [Fact]
    public void ElementsAreRegisteredUnderTheCage()
    {
        Stage.level21();
        // The element is found by its path under the cage, and the parent's ItemReference points
        // back at the same Element.
        Assert.Same(LevelBase.cageGameObject.transform.Find("itemCrossParent/itemCross").gameObject, L.itemCross.gameObject);
        Assert.Same(L.itemCross, L.itemCross.gameObject.transform.parent.GetComponent<ItemReference>().item);
        // Items start hidden (the wand is handed over at once) and are numbered in registration order.
        Assert.False(L.itemCross.visible);
        // Ten items get ids 0 to 9 in the order listed, cross first and wand last.
        Assert.Equal(Enumerable.Range(0, 10), new[] { L.itemCross, L.itemDragonCoin, L.itemEye1, L.itemEye2, L.itemKey, L.itemSpring, L.itemSquare_1, L.itemSquare_2, L.itemSquare_3, L.itemWand }.Select(e => e.itemId));
        // An unknown name gives null and a warning line in the log instead of throwing.
        Assert.Null(LevelBase.registerElement("noSuchObject"));
        Assert.Contains("Warning: Trying to register element with bad name: noSuchObject", EngineLoop.log);
    }

    [Fact]
    public void PlayRunsToItsHotspotAndOffsetClampsOrWraps()
    {
        Stage.level21();
        LevelBase.setHotspots(L.smasher, 5);
        LevelBase.play(L.smasher, 2, -1, 0, 2);
        Assert.True(LevelBase.isPlaying(L.smasher));
        Stage.run(0.2f);
        Assert.Equal(0.4f, L.smasher.current, 3);
        // After 0.2 s the value is at 0.4. Another 0.2 s would pass 0.5, but play stops there,
        // ends the animation and records it in animationEnded.
        Stage.run(0.2f);
        Assert.Equal(0.5f, L.smasher.current);
        Assert.False(LevelBase.isPlaying(L.smasher));
        Assert.Same(L.smasher, LevelBase.animationEnded);

        // Non-circular: 0.95 plus 0.1 is clamped at 1, so offset returns the 0.05 actually moved
        // and the animation is at its end.
        L.smasher.current = 0.95f;
        Assert.Equal(0.05f, LevelBase.offset(L.smasher, 0.1f), 4);
        Assert.True(LevelBase.isAtEnd(L.smasher));
        // Circular: from the clamped 1, adding 0.1 wraps to 0.1 and the full step is returned; a
        // circular animation at 1 is not reported at its end.
        L.smasher.circular = true;
        Assert.Equal(0.1f, LevelBase.offset(L.smasher, 0.1f));
        Assert.Equal(0.1f, L.smasher.current, 4);
        L.smasher.current = 1;
        Assert.False(LevelBase.isAtEnd(L.smasher));
    }

    [Fact]
    public void InventoryTakesEachItemOnceIntoFreeSlotsAndPlacesIt()
    {
        Stage.level21();
        // Level21 hands the wand over at start, so it takes slot 0 and the next item goes to slot
        // 1.
        Assert.Same(L.itemWand, LevelBase.inventory[0]);
        Assert.True(LevelBase.takeItem(L.crossPickup, L.itemCross));
        Assert.Same(L.itemCross, LevelBase.inventory[1]);
        Assert.True(L.itemCross.visible);
        // The taken item shows in the inventory while its pickup in the scene is hidden; a second
        // take of the same item is refused.
        Assert.False(L.crossPickup.visible);
        Assert.False(LevelBase.takeItem(null, L.itemCross));

        // By default takeItem needs an empty hand, so with the wand selected it fails until
        // emptyHanded is false.
        LevelBase.selectedItem = L.itemWand;
        Assert.False(LevelBase.takeItem(null, L.itemKey));
        Assert.True(LevelBase.takeItem(null, L.itemKey, emptyHanded: false));
        LevelBase.selectedItem = null;
        // The three squares bring the count to six items, after which the spring is refused.
        foreach (Element item in L.itemSquare_List) Assert.True(LevelBase.takeItem(null, item));
        Assert.False(LevelBase.takeItem(null, L.itemSpring));

        // Dropped on its place on release, the held item leaves the inventory unless kept.
        LevelBase.selectedItem = L.itemKey;
        // Placing needs the target hit and a release: during Drag it fails, and on Up only the
        // selected item counts.
        L.keyHole.hit = true;
        LevelBase.currentEventType = InteractionEvent.Drag;
        Assert.False(LevelBase.checkItemPlaced(L.itemKey, L.keyHole));
        LevelBase.currentEventType = InteractionEvent.Up;
        Assert.False(LevelBase.checkItemPlaced(L.itemCross, L.keyHole));
        // keepSelectedItem leaves the key in the inventory. The plain call removes it, hides it
        // and deactivates its 2D image in Game.items2d.
        Assert.True(LevelBase.checkItemPlaced(L.itemKey, L.keyHole, keepSelectedItem: true));
        Assert.True(LevelBase.hasItem(L.itemKey));
        Assert.True(LevelBase.checkItemPlaced(L.itemKey, L.keyHole));
        Assert.False(LevelBase.hasItem(L.itemKey));
        Assert.False(L.itemKey.visible);
        Assert.False(Game.items2d[L.itemKey.itemId].gameObject.activeSelf);
    }

    [Fact]
    public void PickedUpGemIsSavedAndNotified()
    {
        Game game = Stage.level21();
        // A focused gem released on Up is picked up: its save byte for gem index 60 is written, it
        // can't be used again and it flies to its placed twin.
        L.gem1.focused = true;
        Level21.processEvent(InteractionEvent.Up);
        Assert.Equal(1, saved(16 + 900 + 3 + 60));
        Assert.False(L.gem1.usable);
        Assert.Same(L.gem1Placed, L.gem1.flyTarget);
        Assert.Single(game.notifications, n => n.isGem);
        // The counter text is filled a frame later from the level's found count and the localized
        // word.
        Stage.frames(1);
        Assert.Equal("1/3 " + Localization.lookupInDictionary("gemsFound"), game.notificationGems.GetComponentInChildren<UnityEngine.UI.Text>().text);
        // It rises for a second, stays two and takes about another to fall away.
        Stage.run(3.6f);
        Assert.Single(game.notifications);
        // Still present at 3.6 s, the notification is gone by 4.2 s.
        Stage.run(0.6f);
        Assert.Empty(game.notifications);
    }

    // With the level's three gems collected before, they show placed, the note doors open and the
    // note taken is saved; a note collected before stays hidden.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void CollectedGemsOpenTheSecretNote(bool noteCollected)
    {
        Stage.begin();
        Game game = Stage.level(typeof(L), 20);
        // Level21's gems are indices 60 to 62; they are marked before any frame runs, so the
        // level's start sees them.
        for (int i = 0; i < 3; i++) PlayerSave.current.gemsCollected[60 + i] = 1;
        PlayerSave.current.notesCollected[20] = (byte)(noteCollected ? 1 : 0);
        // A second and a bit of frames lets the level set its placed gems and open the note doors
        // fully.
        Stage.run(1.2f);
        Assert.False(L.gem2.visible);
        Assert.Equal(1, L.gem2Placed.current);
        Assert.True(LevelBase.isAtEnd(L.noteDoor1));
        Assert.Equal(!noteCollected, L.noteSecret.visible);
    }

    // finishLevel saves the level, then goes on to the next one or back to the menu with the
    // dialog to show; a first finish shows the story note before the next scene.
    [Theory]
    [InlineData(6, "", 7, "Ads", -1, -1, true)]
    [InlineData(4, "", 4, "LevelSelect", -1, 999, true)]
    [InlineData(4, "0123", 4, "LevelSelect", 0, 0, true)]
    [InlineData(6, "6", 7, "Ads", -1, -1, false)]
    [InlineData(6, "67", 6, "LevelSelect", -1, 1, false)]
    public void FinishLevelRoutesToTheNextSceneAndSaves(int levelIndex, string finishedBefore, int levelAfter, string scene, int packFinishDialog, int packShowDialog, bool note)
    {
        Stage.begin();
        Game game = Stage.level(typeof(LevelBase19), levelIndex);
        // Twenty-seven one-pixel sprites give the fade screen a picture for any note index it may
        // show.
        game.fadeScreenRefrence.noteImages = Enumerable.Range(0, 27).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
        // Each digit marks one level finished before, so only single-digit indices can be given
        // this way.
        foreach (char level in finishedBefore) PlayerSave.current.levelsFinished[level - '0'] = 1;
        Game.gameToMenu = Game.gameToMenuStartScreen();
        Stage.frames(1);
        LevelBase.finishLevel();
        Assert.True(LevelBase.levelCompleted);
        Assert.Equal(1, saved(16 + levelIndex));
        // Rows: finishing level 6 first moves on to 7 through Ads, while level 4 stays at 4 and
        // returns to LevelSelect with per-row pack dialog values. With 6 and 7 both already
        // finished, level 6 also returns to LevelSelect with packShowDialog 1.
        Assert.Equal(levelAfter, Game.currentSelectedLevel);
        Assert.Equal(packFinishDialog, Game.gameToMenu.packFinishDialog);
        Assert.Equal(packShowDialog, Game.gameToMenu.packShowDialog);
        // Fourteen quarter-second steps give the fade time to reach the note. The note appears
        // only when the level wasn't finished before and must be dismissed before the scene
        // changes.
        Stage.run(14, 0.25f);
        Assert.Equal(note, game.fadeScreenRefrence.state == FadeState.ShowingNote);
        if (note) game.fadeScreenRefrence.dismissNote();
        Stage.run(1);
        Assert.Equal(scene, SceneManager.GetActiveScene().name);
    }
}
