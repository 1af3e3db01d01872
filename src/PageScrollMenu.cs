/*
 * Pages a horizontal ScrollRect. Drags move its normalized position and sum the movement, and
 * OnEndDrag picks a target page. Update then eases toward endPosition and highlights the indicator
 * for that page.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/* Affixed to the background object that should be scrolled */

public class PageScrollMenu : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
  bool dragging;

  [HideInInspector]
  public float pagesAvailable;
  public float delay = -1;
  public float pageCount = 4;
  
  [SerializeField]
  private Image[] pageIndicators;
  [SerializeField]
  private Sprite pageIndicatorSelected;

  ScrollRect scrollRect;
  float beginDragPosition;
  float dragChanged;
  public float endPosition;
  float velocity;

  float lastChange;

  int page;

  void Awake () {
    page = 0;
    
    pagesAvailable = pageCount;
    scrollRect = gameObject.GetComponent<ScrollRect>();
  }

  void Update () {
    if (!dragging)
      pagesAvailable = pageCount;

    // don't let inertia ruin our day
    if (!dragging && delay <= 0)
      scrollRect.horizontalNormalizedPosition = 
        Mathf.SmoothDamp (scrollRect.horizontalNormalizedPosition, endPosition, ref velocity, 0.125f);

    // Delay only counts down here and does not hold the position, though a positive value still
    // blocks the easing above.
    if (delay > 0) {
      delay -= Time.deltaTime;
    } else
      delay = 0;

    for(int i =0; i<pageIndicators.Length; i++){
      // A null overrideSprite lets each unselected indicator show its own sprite. page changes
      // only in OnEndDrag, so MoveBackPage moves the view but not the highlight.
      pageIndicators[i].overrideSprite = i == page ? pageIndicatorSelected : null;
    }
  }

  int oldPage;
  public void OnBeginDrag (PointerEventData eventData) {
    velocity = 0;
    dragChanged = 0;

    beginDragPosition = scrollRect.horizontalNormalizedPosition;
    // With pageCount 4, position 0.5 gives 0.5*3+0.5 = 2, so the drag starts from page 2.
    oldPage = (int)Mathf.Clamp(scrollRect.horizontalNormalizedPosition * (pageCount - 1) + 0.5f, 0, pageCount - 1);
    dragging = true;
  }

  public void OnDrag (PointerEventData eventData) {
    lastChange = eventData.delta.x / (float)Screen.width / pageCount;
    velocity += lastChange;
    dragChanged += lastChange;
    scrollRect.horizontalNormalizedPosition = beginDragPosition - dragChanged;
    dragging = true;
  }

  public void OnEndDrag (PointerEventData eventData) {
    dragging = false;
    page = oldPage;
    // A net drag past 0.01 either way turns one page, clamped to the pages available; a smaller
    // drag snaps back to the start page.
    if (velocity > 0.01f) {
      page = oldPage - 1;
    } else if (velocity < -0.01f) {
      page = oldPage + 1;
    }
    page = Mathf.Clamp(page, 0, (int)pagesAvailable - 1);

    velocity = -velocity;
    endPosition = (float)page / (pageCount - 1);

  }

  public void MoveBackPage() {
    endPosition = Mathf.Max(0f, endPosition - 1.0f / (pageCount - 1));
  }
}
