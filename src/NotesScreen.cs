using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Note panels and the picked-up note. showNotesScreen fills one panel per collected level note;
/// packToFill (0-4, -1 for none) fills the collected secret notes of that pack once the object is
/// active; removeAllNotes clears the panels and stops that. ShowNote pops the note up where it was
/// picked up, then flies it into the action button.
/// </summary>
public class NotesScreen : MonoBehaviour
{
	/// <summary>
	/// One graphic per note, by level index (secret notes by their index); set by Game and Menu.
	/// </summary>
	public static Sprite[] noteGraphics;

	const int SECRET_NOTES_PER_PACK = 5;

	/// <summary>
	/// Key of each secret note's text within a pack (the pack number is appended); the fourth
	/// note is a picture only.
	/// </summary>
	static readonly string[] secretNoteKeys = { "secretNoteStory", "secretNoteWhat", "secretNoteWhere", null, "secretNoteRecipe" };

	// Cloned for every note: a panel with a NotePanelLayoutController, or else an Image and a Text.
	public GameObject notePanelPrefab;
	// Parent of the panels, e.g. the content of the scroll view.
	public RectTransform content;
	// The picked-up note of ShowNote.
	public Image note;

	public float popTime = 0.6f;
	public float flyTime = 0.8f;
	public float flyEndScale = 0.2f;

	public int packToFill = -1;
	private int filledPack = -1;
	private List<GameObject> panels = new List<GameObject>();

	private bool showing;
	private float showTime;
	private Vector2 noteStart;
	private Vector2 noteTarget;

	void OnEnable()
	{
		syncPack();
	}

	void Update()
	{
		syncPack();

		if (showing)
		{
			showTime += Time.deltaTime;
			animateNote();
		}
	}

	// MARK: - Panels

	public void showNotesScreen()
	{
		removeAllNotes();
		for (int i = 0; i < PlayerSave.getMaxLevelCount(); i++)
		{
			if (Convert.ToBoolean(PlayerSave.current.notesCollected[i]))
			{
				addPanel(graphic(i), Localization.lookupInDictionary("note" + (i + 1)));
			}
		}
	}

	public void removeAllNotes()
	{
		for (int i = 0; i < panels.Count; i++)
		{
			Destroy(panels[i]);
		}
		panels.Clear();
		packToFill = -1;
		filledPack = -1;
	}

	void syncPack()
	{
		if (packToFill < 0 || packToFill == filledPack)
		{
			return;
		}

		int pack = packToFill;
		removeAllNotes();
		for (int k = 0; k < SECRET_NOTES_PER_PACK; k++)
		{
			int index = pack * SECRET_NOTES_PER_PACK + k;
			if (PlayerSave.current.secretNotesCollected[index] == 1)
			{
				string key = secretNoteKeys[k];
				addPanel(graphic(index), key == null ? string.Empty : Localization.lookupInDictionary(key + (pack + 1)));
			}
		}
		packToFill = pack;
		filledPack = pack;

		// One page per panel; the scroll needs at least two pages.
		NotePageScroll pageScroll = GetComponentInChildren<NotePageScroll>();
		if (pageScroll != null)
		{
			pageScroll.pageCount = Mathf.Max(2, panels.Count);
		}
	}

	void addPanel(Sprite sprite, string text)
	{
		GameObject panel = Instantiate(notePanelPrefab, content);
		panel.SetActive(true);

		NotePanelLayoutController layout = panel.GetComponent<NotePanelLayoutController>();
		Image panelImage = layout != null ? layout.image : panel.GetComponentInChildren<Image>();
		Text panelText = layout != null ? layout.text : panel.GetComponentInChildren<Text>();

		if (sprite != null)
		{
			panelImage.sprite = sprite;
		}
		panelText.text = text;
		panels.Add(panel);
	}

	static Sprite graphic(int index)
	{
		if (noteGraphics == null || index < 0 || index >= noteGraphics.Length)
		{
			return null;
		}
		return noteGraphics[index];
	}

	// MARK: - Picked-up note

	public void ShowNote(int level, Vector2 centerPosInPixels, Vector2 actionButtonPosition)
	{
		Sprite sprite = graphic(level);
		if (sprite != null)
		{
			note.sprite = sprite;
		}

		noteStart = centerPosInPixels;
		noteTarget = actionButtonPosition;
		showTime = 0f;
		showing = true;

		note.gameObject.SetActive(true);
		animateNote();
	}

	public void HideNote()
	{
		showing = false;
		note.gameObject.SetActive(false);
	}

	public bool IsShowing()
	{
		return showing;
	}

	/// <summary>
	/// Grows from nothing at the pickup point in popTime, then moves to the action button while
	/// shrinking to flyEndScale in flyTime, and hides.
	/// </summary>
	void animateNote()
	{
		RectTransform noteTransform = note.rectTransform;
		if (showTime < popTime)
		{
			noteTransform.position = noteStart;
			noteTransform.localScale = Vector3.one * Mathf.SmoothStep(0f, 1f, showTime / popTime);
			return;
		}

		float t = flyTime > 0f ? Mathf.Clamp01((showTime - popTime) / flyTime) : 1f;
		noteTransform.position = Vector2.Lerp(noteStart, noteTarget, Mathf.SmoothStep(0f, 1f, t));
		noteTransform.localScale = Vector3.one * Mathf.Lerp(1f, flyEndScale, t);

		if (t >= 1f)
		{
			HideNote();
		}
	}
}
