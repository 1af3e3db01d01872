/*
 * Runs each in-app purchase path the menu offers against StandInStore and checks the result in
 * three places: the requests the store saw, the flags PlayerSave reads back, and the menu's
 * buttons and screens. A purchase is paid only after StandInStore.PayNextPurchase names its
 * product, so a call without it takes the refused path. Each check comes after a frame or two of
 * Stage.frames.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests
{
    const string vip = "com.elretra.thebirdcage2.vip";

    /// <summary>
    /// Clearing current before init makes init build a new PlayerSave, so the asserts see what was
    /// written out, not the object in memory.
    /// </summary>
    static PlayerSave saved()
    {
        PlayerSave.current = null;
        PlayerSave.init();
        return PlayerSave.current;
    }

    [Fact]
    public void VipRefusedThenPaidAndApplied()
    {
        Menu menu = MenuTests.open();
        // Nothing is paid yet, so the request is recorded but VIP stays locked and its buy button
        // stays shown.
        menu.buyVip();
        Stage.frames(2);
        Assert.Equal(new[] { vip }, StandInStore.purchaseRequests);
        Assert.False(saved().vipUnlocked);
        Assert.True(menu.buyButtons[0].activeSelf);

        StandInStore.PayNextPurchase(vip);
        menu.buyVip();
        Stage.frames(2);
        Assert.True(saved().vipUnlocked);
        Assert.True(menu.vipCheck.activeSelf);
        Assert.False(menu.buyButtons[0].activeSelf);
        Assert.True(Program.field<GameObject>(menu, "levelSelectScreen").activeSelf);
    }

    [Theory]
    [InlineData(2, "com.elretra.thebirdcage2.bonus1")]
    [InlineData(4, "com.elretra.thebirdcage2.bonus3")]
    public void LockedPackBoughtThenOpens(int pack, string product)
    {
        Menu menu = MenuTests.open();
        StandInStore.PayNextPurchase(product);
        // For a pack not yet bought, showLevelDialog asks for its product instead of opening; pack
        // 2 maps to bonusUnlocked[0] and buyButtons[1], pack 4 to bonusUnlocked[2] and
        // buyButtons[3].
        Program.call(menu, "showLevelDialog", pack.ToString());
        Assert.False(menu.levelDialog.activeSelf);
        Stage.frames(2);
        Assert.Equal(1, saved().bonusUnlocked[pack - 2]);
        Assert.False(menu.buyButtons[pack - 1].activeSelf);

        Program.call(menu, "showLevelDialog", pack.ToString());
        Assert.True(menu.levelDialog.activeSelf);
        // Still one request, so once the pack was unlocked the second call opened the dialog
        // without buying again.
        Assert.Equal(new[] { product }, StandInStore.purchaseRequests);
    }

    [Theory]
    [InlineData("com.elretra.thebirdcage2.noads")]
    [InlineData("com.elretra.thebirdcage2.gems")]
    public void PaidProductAppliedByTheMenu(string product)
    {
        Menu menu = MenuTests.open();
        StandInStore.PayNextPurchase(product);
        Assert.True(Products.purchaseSafe(product));
        Stage.frames(1);
        PlayerSave save = saved();
        Assert.Equal(product.EndsWith("noads"), save.noAdsUnlocked);
        Assert.Equal(product.EndsWith("gems"), save.gemsUnlocked);
        // The gems product counts as all 75 collectable gems; noads adds none.
        Assert.Equal(product.EndsWith("gems") ? 75 : 0, PlayerSave.getCollectedGemCount());
        Assert.False(save.vipUnlocked);
    }

    [Fact]
    public void RestoreGivesBackWhatWasPaid()
    {
        Menu menu = MenuTests.open();
        menu.Restore();
        Stage.frames(1);
        Assert.False(saved().vipUnlocked);

        StandInStore.PayNextPurchase(vip);
        menu.buyVip();
        Stage.frames(1);
        // Clearing the flag on disk leaves restore as the only way back to VIP.
        PlayerSave.current.vipUnlocked = false;
        PlayerSave.flush();
        menu.Restore();
        Stage.frames(1);
        Assert.True(saved().vipUnlocked);
        Assert.Contains("restore finished: True", EngineLoop.log);
    }

    [Fact]
    public void PricesReadAtEachSceneStart()
    {
        Stage.begin();
        StandInStore.SetPrice(vip, "$2.99");
        Products.init();
        Assert.Equal("$2.99", Products.priceConverter[vip]);

        // The scene callback changes the price before the menu starts, so the new value shows that
        // Products.init read the store again.
        MenuTests.open(scene: m => StandInStore.SetPrice(vip, "3,49 €"));
        Assert.Equal("3,49 €", Products.priceConverter[vip]);
    }
}
