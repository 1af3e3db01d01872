/*
 * Sets its own GameObject active whenever this component's Awake runs.
 */
using UnityEngine;

public class ActiveOnGooglePlay : MonoBehaviour
{
    void Awake()
    {
        this.gameObject.SetActive(true);
    }
}
