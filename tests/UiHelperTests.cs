/*
 * Drives the UI components on blank objects from Stage and checks their sizes, positions, colours
 * and timings after a known number of frames. Every test calls Stage.begin first for a fresh
 * engine and save, because the components read shared static state such as the screen size, safe
 * area and keys. The assembly turns off test parallelization, so tests never overlap on that
 * state. Private serialized fields are filled through Stage.set, and Unity callbacks the frames do
 * not reach are invoked by reflection.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UiHelperTests
{
    /// <summary>
    /// A bare RectTransform at the root; width and height default to zero for tests that do not lay
    /// out by its own size.
    /// </summary>
    static RectTransform rect(string name, float width = 0, float height = 0)
    {
        var go = new GameObject(name);
        var rect = go.AddComponent<RectTransform>();
        rect.sizeDelta = new Vector2(width, height);
        return rect;
    }

    /// <summary>
    /// One whole swipe: the same event data, with only a horizontal delta, goes through begin, drag
    /// and end, so negative x swipes toward the next page.
    /// </summary>
    static void drag(IBeginDragHandler target, float x)
    {
        var data = new PointerEventData(null) { delta = new Vector2(x, 0) };
        target.OnBeginDrag(data);
        ((IDragHandler)target).OnDrag(data);
        ((IEndDragHandler)target).OnEndDrag(data);
    }

    [Fact]
    public void PageScrollSizesItsPagesAndPagesByDrag()
    {
        Stage.begin();
        RectTransform view = rect("LevelPages", 800, 600);
        var pages = new RectTransform[4];
        var dots = new Image[4];
        RectTransform content = Stage.child<RectTransform>(view);
        for (int i = 0; i < 4; i++)
        {
            pages[i] = Stage.child<RectTransform>(content);
            dots[i] = Stage.child<Image>(view);
        }
        var scroll = view.gameObject.AddComponent<PageScroll>();
        scroll.content = content;
        scroll.contentPages = pages;
        scroll.currentContentPageImages = dots;
        Stage.frames(1);
        // Four pages in an 800-wide view: the content becomes 4 × 800 = 3200 wide and each page
        // takes the view's width.
        Assert.Equal(3200, content.rect.width);
        Assert.Equal(800, pages[3].rect.width);

        drag(scroll, -100);
        Stage.frames(90);
        Assert.Equal(1, scroll.GetCurrentPage());
        Assert.Equal(scroll.currentPageColor, dots[1].color);
        Assert.Equal(scroll.otherPageColor, dots[0].color);

        // Five units is below whatever threshold turns a drag into a page change, so the scroll
        // settles back on page 1.
        drag(scroll, 5);   // too small: back to the same page
        Stage.frames(90);
        Assert.Equal(1, scroll.GetCurrentPage());

        // With five levels a page, 12 / 5 = 2 in integer division, so page 2.
        scroll.SetLevelPage(12);   // five levels a page
        Stage.frames(1);
        Assert.Equal(2, scroll.GetCurrentPage());

        // Moving five pages from page 2 would pass the last page; the index stops at 3, and a
        // further forward swipe keeps it there.
        scroll.MovePages(5);
        Stage.frames(90);
        Assert.Equal(3, scroll.GetCurrentPage());
        drag(scroll, -100);
        Stage.frames(90);
        Assert.Equal(3, scroll.GetCurrentPage());
    }

    [Fact]
    public void PageScrollMenuMarksThePageADragEndsOn()
    {
        Stage.begin();
        Sprite selected = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        var indicators = new Image[4];
        PageScrollMenu scroll = null;
        Placeholders.create<ScrollRect>("Packs", view =>
        {
            for (int i = 0; i < 4; i++) indicators[i] = Stage.child<Image>(view);
            scroll = view.gameObject.AddComponent<PageScrollMenu>();
            Stage.set(scroll, "pageIndicators", indicators);
            Stage.set(scroll, "pageIndicatorSelected", selected);
        });
        Stage.frames(1);
        // The first page's indicator is marked after the first frame, before any drag.
        Assert.Same(selected, indicators[0].overrideSprite);

        drag(scroll, -100);
        Stage.frames(60);
        Assert.Same(selected, indicators[1].overrideSprite);
        Assert.Null(indicators[0].overrideSprite);
        // Four pages give three gaps, so page 1 sits at 1 / (4 − 1) = 1/3 of the horizontal scroll
        // range.
        Assert.Equal(1 / 3f, scroll.GetComponent<ScrollRect>().horizontalNormalizedPosition, 2);
    }

    [Fact]
    public void SafeAreaScalerInsetsToTheSafeAreaInCanvasUnits()
    {
        Stage.begin();
        RectTransform canvas = rect("Canvas");
        canvas.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(540, 960);
        RectTransform panel = Stage.child<RectTransform>(canvas);
        // The expected offsets fit a 1080 by 1920 screen against the 540 by 960 reference, a scale
        // of one half: bottom inset 100 px and top inset 1920 − (100 + 1720) = 100 px each become
        // 50 units.
        EngineLoop.safeArea = new Rect(0, 100, 1080, 1720);
        panel.gameObject.AddComponent<ScreenSafeAreaScaler>();
        Stage.frames(1);
        Assert.Equal(new Vector2(0, 50), panel.offsetMin);
        Assert.Equal(new Vector2(0, -50), panel.offsetMax);

        // Left inset 40 px and right inset 1080 − (40 + 1000) = 40 px halve to 20 units, and the
        // vertical offsets drop back to zero.
        EngineLoop.safeArea = new Rect(40, 0, 1000, 1920);
        Stage.frames(1);
        Assert.Equal(new Vector2(20, 0), panel.offsetMin);
        Assert.Equal(new Vector2(-20, 0), panel.offsetMax);
    }

    [Fact]
    public void ScreenSizedLayoutGivesEachActiveChildOneScreenWidth()
    {
        Stage.begin();
        RectTransform canvas = rect("Canvas", 540, 900);
        canvas.gameObject.AddComponent<Canvas>().scaleFactor = 2;
        RectTransform row = Stage.child<RectTransform>(canvas);
        RectTransform[] children = { Stage.child<RectTransform>(row), Stage.child<RectTransform>(row), Stage.child<RectTransform>(row) };
        children[1].gameObject.SetActive(false);
        // Child 1 is inactive before the layout is added and takes no slot: the screen width over
        // scale factor 2 gives each active child 540, so centres fall at 270 and 540 + 270 = 810
        // and the row is 1080 wide.
        row.gameObject.AddComponent<ScreenSizedHorizontalLayout>();
        Stage.frames(2);
        Assert.Equal(new Vector2(270, 0), children[0].anchoredPosition);
        Assert.Equal(new Vector2(810, 0), children[2].anchoredPosition);
        Assert.Equal(new Vector2(540, 900), children[2].sizeDelta);
        Assert.Equal(new Vector2(1080, 900), row.sizeDelta);

        // A 1920-wide screen makes each slot 960 wide, moving the second active child's centre to
        // 960 + 480 = 1440.
        EngineLoop.SetScreen(1920, 1080);
        Stage.frames(1);
        Assert.Equal(new Vector2(1440, 0), children[2].anchoredPosition);
    }

    [Fact]
    public void SimpleAnimatorsMoveTheirRectsOverTime()
    {
        Stage.begin();
        // Tangents of 1 at both ends make the curve return its input between 0 and 1.
        var linear = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        Image blink = Stage.child<Image>(rect("Blink"));
        blink.gameObject.AddComponent<SimpleImageBlinker>().onDuration = 0.5f;
        blink.GetComponent<SimpleImageBlinker>().offDuration = 0.25f;
        RectTransform spin = rect("Spin");
        spin.gameObject.AddComponent<SimpleRectTransformRotator>().rotateSpeed = 90;
        RectTransform grow = rect("Grow");
        var scaler = grow.gameObject.AddComponent<SimpleRectTransformScaler>();
        scaler.scaleSpeed = 1; scaler.scaleAmplitude = 2; scaler.scaleCurve = linear;
        RectTransform move = rect("Move");
        move.anchoredPosition = new Vector2(10, 10);
        var translator = move.gameObject.AddComponent<SimpleRectTransformTranslator>();
        translator.upSpeed = 1; translator.upAmplitude = 100; translator.upCurve = linear;
        translator.rightSpeed = 1.5f; translator.rightAmplitude = 10; translator.rightCurve = linear;
        var uv = Stage.child<RawImage>(rect("Clouds")).gameObject.AddComponent<OffsetAnimation>();
        uv.offset = new Vector2(0.5f, -0.25f);

        Stage.frames(20);   // 1/3 s
        Assert.True(blink.enabled);
        Stage.frames(10);   // 1/2 s
        Assert.False(blink.enabled);
        // After half a second at 90 degrees a second the rect is turned by −45 degrees, read back
        // as 315.
        Assert.Equal(315, spin.localRotation.eulerAngles.z, 1);
        // The expected values fit start plus amplitude times curve at speed times time: scale 1 +
        // 2 × 0.5 = 2, x 10 + 10 × 0.75 = 17.5, y 10 + 100 × 0.5 = 60, uv 0.5 × 0.5 and −0.25 ×
        // 0.5.
        Assert.Equal(2f, grow.localScale.x, 2);
        Assert.Equal(17.5f, move.anchoredPosition.x, 2);
        Assert.Equal(60f, move.anchoredPosition.y, 2);
        Assert.Equal(0.25f, uv.GetComponent<RawImage>().uvRect.x, 3);
        Assert.Equal(-0.125f, uv.GetComponent<RawImage>().uvRect.y, 3);
        // One cycle is 0.5 s on plus 0.25 s off, so 5/6 s falls in the second on phase.
        Stage.frames(20);   // 5/6 s: the next cycle
        Assert.True(blink.enabled);
    }

    [Fact]
    public void UiShakerShakesForItsTimeThenSettlesBack()
    {
        Stage.begin();
        RectTransform lockIcon = rect("Lock");
        lockIcon.anchoredPosition = new Vector2(5, 5);
        var shaker = lockIcon.gameObject.AddComponent<UiShaker>();
        Stage.set(shaker, "rectTransform", lockIcon);
        Stage.set(shaker, "lockShakeDuration", 0.5f);
        Stage.set(shaker, "shakeSpeed", 200f); Stage.set(shaker, "shakeStrength", 10f);
        Stage.set(shaker, "wiggleSpeed", 90f); Stage.set(shaker, "wiggleStrength", 15f);
        Stage.frames(1);

        shaker.Shake();
        Stage.frames(10);
        Assert.NotEqual(new Vector2(5, 5), lockIcon.anchoredPosition);
        Assert.NotEqual(0f, lockIcon.localRotation.eulerAngles.z);

        // Seventy frames in all is well past the 0.5 s shake, so the icon is back at its start and
        // its rotation near zero.
        Stage.frames(60);
        Assert.Equal(new Vector2(5, 5), lockIcon.anchoredPosition);
        // Mapping the angle into −180..180 lets a rotation read back just under 360 count as zero.
        Assert.Equal(0f, Mathf.Repeat(lockIcon.localRotation.eulerAngles.z + 180, 360) - 180, 2);
    }

    [Fact]
    public void ColliderBlockerFadesInWhileTheColliderStaysAndOutAfter()
    {
        Stage.begin();
        Collider camera = new GameObject("CameraCollider").AddComponent<Collider>();
        ColliderScreenBlocker blocker = Placeholders.create<ColliderScreenBlocker>("Blocker", b =>
        {
            Stage.set(b, "fadeTime", 0.5f);
            Stage.set(b, "triggerCollider", camera);
        });
        Image cover = Program.field<Image>(blocker, "screenCover");
        MethodInfo fixedUpdate = typeof(ColliderScreenBlocker).GetMethod("FixedUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
        MethodInfo stay = typeof(ColliderScreenBlocker).GetMethod("OnTriggerStay", BindingFlags.Instance | BindingFlags.NonPublic);
        Stage.frames(1);
        // The first frame sets up the blocker's Rigidbody as kinematic.
        Assert.True(blocker.GetComponent<Rigidbody>().isKinematic);

        // Each frame one physics step as the engine runs it: FixedUpdate, then the trigger's stay.
        for (int i = 0; i < 60; i++)
        {
            fixedUpdate.Invoke(blocker, null);
            stay.Invoke(blocker, new object[] { camera });
            Stage.frames(1);
        }
        Assert.True(blocker.isBlocking());
        // A second of stays is twice the fade time, so 0.66 is the level the cover and its text
        // hold once faded in.
        Assert.Equal(0.66f, cover.color.a, 3);
        Assert.Equal(0.66f, Program.field<Text>(blocker, "screenCoverText").color.a, 3);

        for (int i = 0; i < 60; i++)
        {
            fixedUpdate.Invoke(blocker, null);
            // A stay from any collider other than triggerCollider counts as no contact, so the
            // cover fades out and blocking ends.
            stay.Invoke(blocker, new object[] { new GameObject("Other").AddComponent<Collider>() });
            Stage.frames(1);
        }
        Assert.False(blocker.isBlocking());
        Assert.Equal(0f, cover.color.a);
    }

    [Fact]
    public void RenderTargetFollowsTheScreenAtTheScaleCappedAt1280Pixels()
    {
        Stage.begin();
        CustomSizeRenderTarget target = Placeholders.create<CustomSizeRenderTarget>("RenderTarget");
        Stage.frames(1);
        var texture = (RenderTexture)target.targetImage.texture;
        Assert.Same(texture, target.targetCamera.targetTexture);
        // The expected sizes fit a 1080 by 1920 screen with the longer side capped at 1280: 720 by
        // 1280, the camera drawing into the image's texture.
        Assert.Equal((720, 1280), (texture.width, texture.height));

        EngineLoop.SetScreen(1920, 1080);
        Stage.frames(1);
        Assert.Equal((1280, 720), (target.targetCamera.targetTexture.width, target.targetCamera.targetTexture.height));
        // On a resize the old texture is released and a new one is made at 1280 by 720.
        Assert.False(texture.IsCreated());

        // Half of 1920 by 1080 is 960 by 540, under the cap, so the percentage applies unchanged.
        CustomSizeRenderTarget.screenPercentage = 0.5f;
        Stage.frames(1);
        Assert.Equal((960, 540), (target.targetCamera.targetTexture.width, target.targetCamera.targetTexture.height));
    }

    [Fact]
    public void BackKeyPressesTheButtonOnlyWhileItsPanelIsClosed()
    {
        Stage.begin();
        int clicks = 0;
        AndroidBackButton back = Placeholders.create<AndroidBackButton>("Back", b => b.gameObject.AddComponent<Button>().onClick.AddListener(() => clicks++));
        Stage.frames(1);

        EngineLoop.SetKey(KeyCode.Escape, true);
        // Escape held for two frames while the panel's parent is active presses nothing.
        Stage.frames(2);
        EngineLoop.SetKey(KeyCode.Escape, false);
        Assert.Equal(0, clicks);

        back.parent.SetActive(false);
        EngineLoop.SetKey(KeyCode.Escape, true);
        Stage.frames(2);
        // With the parent inactive, a two-frame hold gives exactly one click.
        Assert.Equal(1, clicks);
    }
}
