/*
 * Tests Services from the menu scene: promo images and links fetched over HTTP, Google Play
 * sign-in through PlayGamesPlatform, and the service log drawn on a level. Promo state lives in
 * static Services fields shared across tests, so the promo test first waits for requests an
 * earlier start left running and sets both promos back to null at the end. Sign-in is refused
 * unless PlayGamesPlatform.AcceptNextSignIn was called first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
    // A PNG header is all the engine needs for the image's size.
    static readonly byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 4, 0, 0, 0, 2, 8, 6, 0, 0, 0 };

    // The menu scene as the app starts it; its Start runs Services.init.
    static Menu menu()
    {
        Menu menu = Program.openMenu();
        Stage.frames(1);
        return menu;
    }

    // Runs frames until both promos' requests have ended and the next update has looked at them.
    static void awaitPromos()
    {
        // Gives up after 10 seconds, running one frame and sleeping 5 ms each round until all four
        // requests are done.
        var clock = Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 10000 && !(Services.coverPromo.imgRequest.isDone && Services.coverPromo.linksRequest.isDone
            && Services.moreGamesPromo.imgRequest.isDone && Services.moreGamesPromo.linksRequest.isDone))
        {
            Stage.frames(1);
            Thread.Sleep(5);
        }
        Stage.frames(2);
    }

    [Fact]
    public void PromosShowInTheMenuOnlyOnceTheirServerAnswers()
    {
        Stage.begin();
        // Waits out promo requests from an earlier menu start before this test starts its own.
        if (Services.coverPromo != null) awaitPromos();
        try
        {
            // With no server listening, both fetches fail: the cover promo stays invalid and its
            // link opens nothing.
            Menu noServer = menu();
            awaitPromos();
            Assert.False(Services.coverPromo.valid);
            Assert.Contains(EngineLoop.log, l => l.StartsWith("promo fetch failed"));
            noServer.openPromoLink();
            Assert.Empty(EngineLoop.openedUrls);

            using var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:8765/promo/");
            server.Start();
            // Answers every request until Stop: paths ending in .png get the image bytes, any
            // other path a text body whose link is built from the file name, padded with a blank
            // line and spaces and followed by an extra line; the opened URLs show only the trimmed
            // link is used.
            var serving = new Thread(() =>
            {
                try
                {
                    while (server.IsListening)
                    {
                        HttpListenerContext context = server.GetContext();
                        string path = context.Request.Url.AbsolutePath;
                        byte[] body = path.EndsWith(".png") ? png : Encoding.UTF8.GetBytes("\n  https://example.org/" + Path.GetFileNameWithoutExtension(path) + "\nignored\n");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            serving.Start();

            // The next scene start fetches the failed promos again.
            Menu withServer = menu();
            awaitPromos();
            server.Stop();
            serving.Join(2000);

            Assert.True(Services.coverPromo.valid);
            Image cover = Program.field<Image>(withServer, "coverPromo");
            Assert.Equal(4, cover.sprite.texture.width);
            Assert.True(Program.field<Button>(withServer, "moreGamesButton").gameObject.activeSelf);
            withServer.openPromoLink();
            withServer.openMoreGamesPromoLink();
            withServer.openCrossPromoLink();
            // The cover and more-games links come from the served text; the cross-promo link
            // points at the same host.
            Assert.Equal(new[] { "https://example.org/cover-link", "https://example.org/moregames-link", "http://127.0.0.1:8765/bc1" }, EngineLoop.openedUrls);
        }
        finally
        {
            // Clearing both promos keeps the next test from inheriting this server's results.
            Services.coverPromo = Services.moreGamesPromo = null;
        }
    }

    [Fact]
    public void SignInIsRefusedSoNothingReachesTheService()
    {
        Stage.begin();
        Menu menu = ServicesTests.menu();
        // Turns services on before the sign-in attempt so the refusal has a value to reset.
        PlayerSave.current.useGameServices = 1;

        menu.googlePlayServicesLogin();
        Services.saveAchievement("ACHIEVEMENT_ID_ALL_GEMS");
        PlayerSave.flush();
        Stage.frames(2);

        Assert.Equal(1, PlayGamesPlatform.signInRequests);
        // A refused sign-in resets useGameServices to 0, and it is still 0 after a reload, so the
        // reset was saved.
        Assert.Equal(0u, PlayerSave.current.useGameServices);
        PlayerSave.current = null;
        PlayerSave.init();
        Assert.Equal(0u, PlayerSave.current.useGameServices);
        Assert.Contains("Google Play sign-in refused", EngineLoop.log);
        Assert.Empty(PlayGamesPlatform.reportedAchievements);
        // The cloud buffer is kept for a later sign-in, not sent.
        Assert.Empty(PlayGamesPlatform.cloudSaves);
        Assert.NotNull(Services.dataToWriteToCloud);
    }

    [Fact]
    public void SignedInAchievementsAndSavesReachTheServiceUntilSignOut()
    {
        string data = Stage.begin();
        Menu menu = ServicesTests.menu();
        // The next sign-in is accepted, so flush sends the file bytes as one cloud save and then
        // clears the buffer.
        PlayGamesPlatform.AcceptNextSignIn();

        menu.googlePlayServicesLogin();
        Services.saveAchievement("ACHIEVEMENT_ID_ALL_GEMS");
        PlayerSave.flush();
        Stage.frames(1);

        Assert.Equal(1u, PlayerSave.current.useGameServices);
        Assert.True(menu.buttonGooglePlayServicesLogout.activeSelf);
        Assert.Equal(new[] { "ACHIEVEMENT_ID_ALL_GEMS" }, PlayGamesPlatform.reportedAchievements);
        Assert.Equal(File.ReadAllBytes(Path.Combine(data, PlayerSave.SAVE_FILE_NAME)), Assert.Single(PlayGamesPlatform.cloudSaves));
        Assert.Null(Services.dataToWriteToCloud);
        Assert.DoesNotContain(EngineLoop.log, l => l == "cloud save failed" || l.StartsWith("achievement not reported"));

        // After sign-out, a new achievement and the next buffer stay local: both counts stay at
        // one and the buffer is kept.
        menu.googlePlayServicesLogout();
        Services.saveAchievement("ACHIEVEMENT_ID_TUTORIAL");
        Stage.frames(1);

        Assert.Equal(0u, PlayerSave.current.useGameServices);
        Assert.False(menu.buttonGooglePlayServicesLogout.activeSelf);
        Assert.Single(PlayGamesPlatform.reportedAchievements);
        Assert.Single(PlayGamesPlatform.cloudSaves);
        Assert.NotNull(Services.dataToWriteToCloud);
    }

    [Fact]
    public void TheServiceLogIsDrawnOnTheLevelScreen()
    {
        Stage.level21();
        // Logged text appears among the labels drawn after one level frame.
        Services.log("cloud save failed");
        Stage.frames(1);
        Assert.Contains("cloud save failed", EngineLoop.labels);
    }
}
