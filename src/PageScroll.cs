using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Paged horizontal scroller; drags move the content directly and on release it eases to a whole
/// page.
/// </summary>
public class PageScroll : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    // the page that this scroll view will contain :P
    public RectTransform content;
    public RectTransform[] contentPages;

    // images of the page indicators
    public Image[] currentContentPageImages;

    // Color of the page that is currently selected, notseletced
    public Color currentPageColor = new Color(1, 1, 1, 1);
    public Color otherPageColor = new Color(0.5f, 0.5f, 0.5f, 1);
    
    bool dragging = false;

    private ScrollRect scrollRect;
    private int currentPage;

    private float beginDragPosition;
    private float dragChanged;
    private float targetPosition;
    private float dragVelocity;
    private float lastChange;
    private int oldPage;

    private float delay = -1;
    private int setToPage = -1;

    protected void Start()
    {
        // make a new ui.scrollrect with the correct stuff
        scrollRect = gameObject.AddComponent(typeof(ScrollRect)) as ScrollRect;
        scrollRect.content = content;
        scrollRect.horizontal = false;
        scrollRect.vertical = false;
        scrollRect.movementType = ScrollRect.MovementType.Unrestricted;
        scrollRect.inertia = false;
        scrollRect.scrollSensitivity = 1;
        scrollRect.viewport = null;
        scrollRect.horizontalScrollbar = null;
        scrollRect.verticalScrollbar = null;
        scrollRect.onValueChanged.RemoveAllListeners();
        
        // resize content pages to 1/nth of the screen width
        var sizeTransform = scrollRect.content;
        float pageWidth = gameObject.GetComponent<RectTransform>().rect.width;
        // Content width is the page count times the viewport width, e.g. 4 pages at 800 gives
        // 3200.
        sizeTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, contentPages.Length * pageWidth);
        for (int i = 0; i < contentPages.Length; i++)
        {
            contentPages[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pageWidth);

        }

        // use current color as active
        if (currentContentPageImages != null)
        {
            for (int i = 0; i < currentContentPageImages.Length; i++)
            {
                if (i == currentPage)
                {
                    currentContentPageImages[i].color = currentPageColor;
                }
                else
                {
                    currentContentPageImages[i].color = otherPageColor;
                }
            }
        }
    }

    void Update()
    {
        if (delay > 0)
        {
            delay -= Time.deltaTime;
        }

        // delay is only decreased while positive and starts at -1, so easing runs whenever not
        // dragging.
        if (!dragging && delay < 0)
        {
            scrollRect.horizontalNormalizedPosition = Mathf.SmoothDamp(scrollRect.horizontalNormalizedPosition, targetPosition, ref dragVelocity, 0.125f); // Easing function :)
        }

        // jump directly to the requested page
        if (setToPage != -1)
        {
            // Normalized position per page is index/(count-1); with 5 pages, page 2 is 0.5. A
            // single page divides by zero.
            float target = (float)setToPage / (contentPages.Length - 1);
            scrollRect.horizontalNormalizedPosition = target;
            targetPosition = target;
            setToPage = -1;
        }

        currentPage = GetCurrentPage();
        if (currentContentPageImages != null)
        {
            for (int i = 0; i < currentContentPageImages.Length; i++)
            {
                if (i == currentPage)
                {
                    currentContentPageImages[i].color = currentPageColor;
                }
                else
                {
                    currentContentPageImages[i].color = otherPageColor;
                }
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // store all values when begining to drag
        dragVelocity = 0;
        dragChanged = 0;
        beginDragPosition = scrollRect.horizontalNormalizedPosition;
        oldPage = GetCurrentPage();

        dragging = true;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Calculate how much we have dragged, using these for "interpolating"
        if (contentPages.Length > 0)
        {
            // The drag is converted to normalized units; dragging right lowers the position,
            // moving toward earlier pages.
            lastChange = eventData.delta.x / Screen.width / contentPages.Length;
            // dragVelocity doubles as the summed drag, read on release for direction.
            dragVelocity += lastChange;
            dragChanged += lastChange;

            scrollRect.horizontalNormalizedPosition = beginDragPosition - dragChanged;
            dragging = true;
        }
        else
        {
            Debug.LogError("ScrollPage has no page content!!");
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
        // Get the page we were before dragging started
        int newPage = oldPage;

        // If the drag is to the right, go to page before where we were
        if (dragVelocity > 0.01f) newPage = oldPage - 1;

        // If the drag is to the left, go to the page next from we were
        else if (dragVelocity < -0.01f) newPage = oldPage + 1;

        // Make sure we're not out of bounds
        newPage = Mathf.Clamp(newPage, 0, contentPages.Length - 1);

        // The eased targetposition is dependant on the velocity we let go with, so take this in account
        dragVelocity = -dragVelocity;

        // Set targetposition
        targetPosition = newPage / ((float)contentPages.Length - 1);
    }

    public void MovePages(int noPages)
    {
        if (contentPages.Length == 0)
            Debug.LogError("Content pages of ScrollPage are not initialized");

        else
        {
            // Relative move from the current target, clamped to the first and last pages.
            targetPosition = targetPosition + (float)(noPages) / (contentPages.Length - 1);
            targetPosition = Mathf.Clamp01(targetPosition);
        }
    }

    public void MoveToPage(int noPage)
    {
        if (noPage < 0 || noPage >= contentPages.Length)
            Debug.LogError("Can not set page to less than 0 or more than number of content pages of ScrollPage");

        else
        {
            targetPosition = (float)(noPage) / (contentPages.Length - 1);
        }
    }

    public void SetLevelPage(int levelNumber)
    {
        // set the page to where level is
        int noPage = levelNumber / 5;

        if (noPage < 0 || noPage >= contentPages.Length)
            Debug.LogError("Can not set page to less than 0 or more than number of content pages of ScrollPage");
        else
        {
            setToPage = noPage;
        }
    }

    public int GetCurrentPage()
    {
        // returns the current selected page
        return (int)Mathf.Clamp(scrollRect.horizontalNormalizedPosition * (contentPages.Length - 1) + 0.5f, 0, contentPages.Length - 1);
    }
}
