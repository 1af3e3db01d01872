/*
 * Holds the state of one element as public fields only, with no methods, so all reading and
 * updating happens outside this class; several fields point to other Element instances and link
 * elements to one another.
 */
using UnityEngine;

public class Element
{
	public int id;
	public int itemId;

	public string name;
	public string localName; 

	/// <summary>
	/// Null until assigned, like every reference field here that has no initializer.
	/// </summary>
	public Element area;
	public bool focused = false;
	public bool hit;

	// Forward Anim
	public float current;
	public int currentHotspot;
	public float commited;
	public int commitedHotspot;
	public DragType dragType;

	//Things
	public float hotspotsLength;

	public int hotspotCount;
	public HotspotType hotspotType;
	/// <summary>
	/// Starts as null; defaultHotspots below holds a two-point set, 0 and 1.
	/// </summary>
	public float[] hotspots;

	// Position stuff...
	public Quaternion originalLocalRotation;
	public Vector3 rotationAxis;
	public Vector3 originalLocalPosition;
	public Vector3 originalLocalScale;
	public Vector3 hideLocalVector;

	public bool visible;
	public bool usable;
	public GameMode availableInMode;

	public Element take;

	public int timelineIndex;
	public AnimationState animationState;
	public int animationClip;
	public int animationClipCount;
	public Element animationParent;

	public GameObject gameObject;
	public int animateToHotspot;

	public Color originalEmissionColor;
	public float animateMaterialTo;
	
	public bool vibrate;
	public int vibrationHotspotCount;	
	public float currentPastFrame;

	public int animClipPastFrame;
	public int birdcageVersion;

	public bool animating;

	public int vibrationHotspotOverride;
	public bool circular;
	public float hotspotSnapSpeed;
	public float animSpeed;
	public float animDelay;

	public int animTargetHotspot;

	public int cachedHotspot;
	public float cachedHotspotCurrent;
	public int cachedHotspotAnimClip;

	public bool animateDissolve;
	public bool animateSpellHintFade;

	public float animateFadeDefaultMaxOpacity;
	public float animateFadeDefaultMinOpacity;

	/// <summary>
	/// Every instance shares this one array; readonly fixes only the reference, so its two entries
	/// can still be written.
	/// </summary>
	public static readonly float[] defaultHotspots = new float[2]{0,1};

	public Vector3 flyVelocity;
	public Quaternion flyRotationVelocity;

	public Element flyTarget;
	public Element flyCageElement;

	public DragRotateMode dragRotateMode;

	public Vector3 dragFacingPointerPosLastFrame;

	public float worldSpaceVibrateCumulativeDistanceTraveled;

	public Vector3 dragFromToDragStartOffset;

	/// <summary>
	/// Starts at 1, while the other numeric fields start at zero.
	/// </summary>
	public float animationSpeed = 1;
}
