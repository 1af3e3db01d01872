using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Fades a screen cover image and its text in while one chosen collider stays inside this object's
/// trigger, and fades them out after it leaves. Each FixedUpdate clears isTriggerColliderInside,
/// and OnTriggerStay sets it again in the same physics step while the collider remains. Update
/// moves fadeTimer toward fadeTime or toward zero and turns it into an alpha of at most 0.66.
/// </summary>
public class ColliderScreenBlocker : MonoBehaviour {
    [SerializeField]
    private float fadeTime; //Fade in from 0 to fadeTime
    [SerializeField]
    private Image screenCover;
    [SerializeField]
    private Text screenCoverText;
    [SerializeField]
    private Collider triggerCollider;

    private float fadeTimer;
    private bool isTriggerColliderInside;


    public bool isBlocking() {
        // This is also true while fading out, until the timer reaches exactly 0.
        return fadeTimer != 0f;
    }


    private void Start() {
        isTriggerColliderInside = false;
        setBlockerGraphicsAlpha(0f);
        fadeTimer = 0f;

        Rigidbody rb = gameObject.GetComponent<Rigidbody>();

        if(rb == null) {
            // A Rigidbody is added when none exists so that trigger callbacks reach this object.
            rb = gameObject.AddComponent<Rigidbody>();
        }

        rb.isKinematic = true; //Thanks unity for making rigidbodies required
        rb.useGravity = false; //Just to be extra sure
    }


    private void Update() {
        if (isTriggerColliderInside) {
            fadeTimer = Mathf.Clamp(fadeTimer + Time.deltaTime, 0, fadeTime);
        } else {
            fadeTimer = Mathf.Clamp(fadeTimer - Time.deltaTime, 0, fadeTime);
        }


        float maxAlpha = 0.66f;
        // With fadeTime 0.5, a quarter second inside gives (0.25 / 0.5) * 0.66 = 0.33 alpha.
        setBlockerGraphicsAlpha((fadeTimer / fadeTime) * maxAlpha);
    }


    private void OnTriggerStay(Collider other) {
        if (other == triggerCollider) {
            isTriggerColliderInside = true;
        }
    }


    private void FixedUpdate() {
        // This runs before the physics step's trigger callbacks, so the flag stays false once the
        // collider has left.
        isTriggerColliderInside = false;
    }


    private void setBlockerGraphicsAlpha(float alpha) {
        Color color = screenCover.color;
        color.a = alpha;
        screenCover.color = color;

        color = screenCoverText.color;
        color.a = alpha;
        screenCoverText.color = color;
    }
}
