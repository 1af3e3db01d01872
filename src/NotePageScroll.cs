/*
 * Snaps a horizontal ScrollRect to evenly spaced pages. The drag handlers set its normalized
 * position by hand and sum the movement into velocity. OnEndDrag turns that sum into a target
 * page, and Update eases toward endPosition when neither a drag nor a delay is active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/* Affixed to the background object that should be scrolled */

public class NotePageScroll : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler {
  bool dragging;

  [HideInInspector]
  public float pagesAvailable;
  public float delay = -1;
  public float pageCount = 7;

  ScrollRect scrollRect;
  [HideInInspector]
  public float unitPosition;
  float beginDragPosition;
  float dragChanged;
  public float endPosition;
  float velocity;

  float lastChange;

  void Awake () {
    pagesAvailable = pageCount;
    scrollRect = gameObject.GetComponent<ScrollRect>();
  }

  void Update () {
    if (!dragging)
      pagesAvailable = pageCount;

    // don't let inertia ruin our day
    if (!dragging && delay <= 0)
      scrollRect.horizontalNormalizedPosition = unitPosition =
        Mathf.SmoothDamp (unitPosition, endPosition, ref velocity, 0.125f);

    // A positive delay counts down while pinning the view at unitPosition; otherwise it is set to
    // 0, so the default of -1 lasts only one frame.
    if (delay > 0) {
      delay -= Time.deltaTime;
      scrollRect.horizontalNormalizedPosition = unitPosition;
    } else
      delay = 0;
  }

  int oldPage;
  public void OnBeginDrag (PointerEventData eventData) {
    velocity = 0;
    dragChanged = 0;
    
    unitPosition = beginDragPosition = scrollRect.horizontalNormalizedPosition;
    // Rounds to the nearest page: with pageCount 7 and position 0.4, 0.4*6+0.5 = 2.9 truncates to
    // page 2.
    oldPage = (int)Mathf.Clamp(scrollRect.horizontalNormalizedPosition * (pageCount - 1) + 0.5f, 0, pageCount - 1);
    dragging = true;
  }

  public void OnDrag (PointerEventData eventData) {
    // A 100 px drag on a 1000 px screen with 7 pages gives about 0.014, which passes the 0.01
    // page-turn threshold in OnEndDrag.
    lastChange = eventData.delta.x / (float)Screen.width / pageCount;
    velocity += lastChange;
    dragChanged += lastChange;
    unitPosition = scrollRect.horizontalNormalizedPosition = beginDragPosition - dragChanged;
    dragging = true;
  }

  public void OnEndDrag (PointerEventData eventData) {
    dragging = false;
    unitPosition = scrollRect.horizontalNormalizedPosition;

    int newPage = oldPage;
    if (velocity > 0.01f) {
      newPage = oldPage - 1;
    } else if (velocity < -0.01f) {
      newPage = oldPage + 1;
    }
    newPage = Mathf.Clamp(newPage, 0, (int)pagesAvailable - 1);

    // Negated because the position moves opposite to the drag delta, so SmoothDamp starts out
    // moving the way the drag went.
    velocity = -velocity;
    endPosition = (float)newPage / (pageCount - 1);

  }

  public void MoveBackPage() {
    endPosition = Mathf.Max(0f, endPosition - 1.0f / (pageCount - 1));
  }

  public void moveToPosition(int position){
    endPosition = ((float)position / (pageCount-1));
  }

}
