/*
 * Checks Localization through its uses: the menu translating the Texts of its scene at start,
 * direct lookups, and SyncPrice building a label from the store price. Texts are made in the scene
 * callback so they exist when the menu's Start runs.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LocalizationTests
{
    /// <summary>
    /// Creates a Text on a new GameObject in the current scene, where the menu's start looks for
    /// texts.
    /// </summary>
    static Text text(string value)
    {
        Text text = new GameObject("Text").AddComponent<Text>();
        text.text = value;
        return text;
    }

    [Fact]
    public void MenuStartTranslatesTheTextsOfItsScene()
    {
        Stage.begin();
        Text pack = null, plain = null, blank = null;
        Program.openMenu(m => { pack = text("owlPack"); plain = text("Level 3"); blank = text(" "); });
        Stage.frames(2);
        // Only a known key is replaced; plain text and whitespace stay as they are.
        Assert.Equal("Owl Pack", pack.text);
        Assert.Equal("Level 3", plain.text);
        Assert.Equal(" ", blank.text);
    }

    [Theory]
    [InlineData("", "%%")]   // the empty key: Level1007 hides its tutorial text
    [InlineData("noSuchKey", "noSuchKey")]
    public void LookupGivesTheTextOrTheKey(string key, string expected)
    {
        Stage.begin();
        // init loads the dictionary first. An unknown key comes back unchanged, while the empty
        // key gives the fixed text asserted.
        Localization.init();
        Assert.Equal(expected, Localization.lookupInDictionary(key));
    }

    [Theory]
    [InlineData(false, "Options ($4.99)")]
    [InlineData(true, "$4.99")]
    public void SyncPriceShowsTheStorePrice(bool simple, string expected)
    {
        Stage.begin();
        // Cleared so no price from an earlier test is already known.
        Products.priceConverter.Clear();
        UnityEngine.Purchasing.StandInStore.SetPrice("com.elretra.thebirdcage2.bonus2", "$4.99");
        SyncPrice price = Placeholders.create<SyncPrice>("Price", p =>
        {
            p.gameObject.AddComponent<Text>().text = "Buy";
            p.baseText = "options";
            p.product = "com.elretra.thebirdcage.bonus2";
            p.simple = simple;
        });
        Text shown = price.GetComponent<Text>();
        Stage.frames(1);
        // Before Products.init the label keeps its own text. Afterwards it becomes the translated
        // base text with the price, or just the price when simple is set.
        Assert.Equal("Buy", shown.text);

        Products.init();
        Stage.frames(1);
        Assert.Equal(expected, shown.text);
    }
}
