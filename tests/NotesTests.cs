/*
 * Checks notes from pickup to display: a level's note tap saving the note and flying it to the
 * help button, and NotesScreen in game and menu filling one panel per collected note. It also
 * checks NotePageScroll snapping between pages and NotePanelLayoutController sizing a panel.
 * NoteLevel exists only to reach LevelBase's processNote, and panelPrefab gives a NotesScreen the
 * image and text its cloned panels need.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class NotesTests
{
    // A level's tap on its note, as a level's processEvent passes it on.
    class NoteLevel : LevelBase
    {
        /// <summary>
        /// processNote is reachable only from a subclass, as a level passes its event on.
        /// </summary>
        public static void tap(Element note) { processNote(InteractionEvent.Up, note); }
    }

    // The panel a NotesScreen clones for each note: an image and a text.
    static void panelPrefab(NotesScreen screen)
    {
        Stage.child<Image>(screen.notePanelPrefab.transform);
        Stage.child<Text>(screen.notePanelPrefab.transform);
    }

    static string[] panelTexts(NotesScreen screen)
    {
        // Passing true includes inactive children, so hidden panels still count.
        return screen.content.gameObject.GetComponentsInChildren<Text>(true).Select(t => t.text).ToArray();
    }

    [Fact]
    public void ANoteTappedInTheLevelIsSavedShownAndFliesToTheHelpButton()
    {
        Game game = Stage.level21(2);
        game.helpButton.rectTransform.position = new Vector3(900, 100, 0);
        LevelBase21.noteSecret.focused = true;
        // Start and current pointer are equal, so the release counts as a tap and not a drag.
        LevelBase.pointerStartPositionRelative = LevelBase.pointerPositionRelative;

        NoteLevel.tap(LevelBase21.noteSecret);

        Assert.True(game.notesScreenRefrence.IsShowing());
        Assert.True(game.notesScreenRefrence.note.gameObject.activeSelf);
        Assert.False(LevelBase21.noteSecret.visible);
        // Reloaded from disk to show the note was saved.
        PlayerSave.current = null;
        PlayerSave.init();
        Assert.Equal(1, PlayerSave.current.notesCollected[20]);

        // After 90 frames the note has hidden and ended at the help button's position of (900,
        // 100).
        Stage.frames(90);
        Assert.False(game.notesScreenRefrence.IsShowing());
        Assert.False(game.notesScreenRefrence.note.gameObject.activeSelf);
        Assert.Equal(new Vector3(900, 100, 0), game.notesScreenRefrence.note.rectTransform.position);
    }

    [Fact]
    public void ADragEndingOnTheNoteDoesNotPickItUp()
    {
        Game game = Stage.level21(2);
        LevelBase21.noteSecret.focused = true;
        // A move of 0.1 between start and release counts as a drag, so nothing is shown or saved.
        LevelBase.pointerStartPositionRelative = new Vector2(0.2f, 0.5f);
        LevelBase.pointerPositionRelative = new Vector2(0.3f, 0.5f);

        NoteLevel.tap(LevelBase21.noteSecret);

        Assert.False(game.notesScreenRefrence.IsShowing());
        Assert.Equal(0, PlayerSave.current.notesCollected[20]);
    }

    [Fact]
    public void TheNotesScreenShowsOnePanelPerCollectedNote()
    {
        Stage.begin();
        Game game = Stage.level(typeof(LevelBase21), 20);
        panelPrefab(game.notesScreenRefrence);
        Stage.frames(2);
        // Saved indices 3 and 20 show as note4 and note21, one higher than the index.
        PlayerSave.current.notesCollected[3] = 1;
        PlayerSave.current.notesCollected[20] = 1;

        // Calling twice doesn't duplicate panels: two notes still give two texts.
        game.ShowNotesScreen();
        game.ShowNotesScreen();
        Stage.frames(1);

        Assert.Equal(new[] { "note4", "note21" }, panelTexts(game.notesScreenRefrence));
        Assert.True(game.notesScreenRefrence.gameObject.activeSelf);
        Assert.True(game.notesGridRefrence.gameObject.activeSelf);
    }

    [Fact]
    public void TheMenuShowsTheSecretNotesOfOnePack()
    {
        Stage.begin();
        Menu menu = Program.openMenu(m =>
        {
            panelPrefab(m.secretNotesScreen);
            Stage.child<ScrollRect>(m.secretNotesScreen).gameObject.AddComponent<NotePageScroll>();
        });
        Stage.frames(2);
        NotesScreen screen = menu.secretNotesScreen;
        // Pack 2 holds secret notes 5-9; its fourth note is a picture only.
        foreach (int note in new[] { 5, 8, 9 }) PlayerSave.current.secretNotesCollected[note] = 1;

        menu.showSecretNotesForPack(1);
        Stage.frames(2);
        // Note 8 is the picture-only one, so its text is empty; three notes give three pages.
        Assert.Equal(new[] { "secretNoteStory2", "", "secretNoteRecipe2" }, panelTexts(screen));
        Assert.Equal(3, screen.GetComponentInChildren<NotePageScroll>().pageCount);
        Assert.False(menu.secretNotestPicker.activeSelf);

        // hideSecretNotes removes the panels, hides the screen and brings the pack picker back.
        menu.hideSecretNotes();
        Stage.frames(1);
        Assert.Empty(panelTexts(screen));
        Assert.False(screen.gameObject.activeSelf);
        Assert.True(menu.secretNotestPicker.activeSelf);

        // Opened again after going back; a pack without notes still pages over two.
        menu.showSecretNotesForPack(0);
        Stage.frames(1);
        Assert.Empty(panelTexts(screen));
        Assert.Equal(2, screen.GetComponentInChildren<NotePageScroll>().pageCount);
    }

    [Theory]
    [InlineData(0, -100f, 1)]   // dragged left: the next page
    [InlineData(2, 5f, 2)]      // a small drag snaps back
    [InlineData(6, -100f, 6)]   // no page after the last
    public void NotePagesFollowTheDragDirection(int startPage, float dragX, int endPage)
    {
        Stage.begin();
        var scroll = Stage.child<ScrollRect>(Stage.child<RectTransform>(new GameObject("notes").transform)).gameObject.AddComponent<NotePageScroll>();
        // The normalized position is the page over 6, so pages run 0 to 6; 120 frames let the
        // scroll settle.
        scroll.moveToPosition(startPage);
        Stage.frames(120);
        var drag = new PointerEventData(null) { delta = new Vector2(dragX, 0) };

        scroll.OnBeginDrag(drag);
        scroll.OnDrag(drag);
        scroll.OnEndDrag(drag);
        Stage.frames(120);

        // For example, the next page after 0 ends at 1/6, about 0.167.
        Assert.Equal(endPage / 6f, scroll.GetComponent<ScrollRect>().horizontalNormalizedPosition, 3);
    }

    [Theory]
    [InlineData(200f, 100f, 700f, 350f, 510f)]   // a wide picture takes the panel's width
    [InlineData(100f, 200f, 350f, 700f, 160f)]   // a tall one is capped at 75% of its height
    public void ANotePanelFitsItsPictureAndGivesTheRestToTheText(float spriteWidth, float spriteHeight, float imageWidth, float imageHeight, float textHeight)
    {
        Stage.begin();
        var parent = Stage.child<RectTransform>(new GameObject("panel").transform);
        parent.sizeDelta = new Vector2(800, 1000);
        var layout = Stage.child<NotePanelLayoutController>(parent);
        layout.parent = parent;
        layout.image = Stage.child<Image>(parent);
        layout.text = Stage.child<Text>(parent);
        layout.deco1 = Stage.child<Image>(parent);
        layout.deco2 = Stage.child<Image>(parent);
        layout.topPadding = 50; layout.sidePading = 50; layout.decoHeight = 40; layout.decoAspect = 2;
        layout.image.sprite = Sprite.Create(new Texture2D((int)spriteWidth, (int)spriteHeight), new Rect(0, 0, spriteWidth, spriteHeight), Vector2.zero);

        Stage.frames(1);

        // Wide: width 700 is 800 less two side paddings of 50, and height 350 follows from 2:1.
        // Tall: height 700, width 350 from 1:2. The text takes the image's width, and image plus
        // text height comes to 860 of 1000 in both rows.
        Assert.Equal(new Vector2(imageWidth, imageHeight), layout.image.rectTransform.sizeDelta);
        Assert.Equal(new Vector2(imageWidth, textHeight), layout.text.rectTransform.sizeDelta);
        // deco1 sits left by half the unused width and 70 below the image top, at (-50, -420) for
        // the wide picture.
        Assert.Equal(new Vector2(-(800 - imageWidth) / 2, -imageHeight - 70), layout.deco1.rectTransform.anchoredPosition);
    }
}
