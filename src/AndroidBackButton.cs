/*
 * Makes the Escape key, which Android reports for Back, click this object's Button, unless parent
 * is set and active.
 */
using UnityEngine;
using UnityEngine.UI;

public class AndroidBackButton : MonoBehaviour
{
    public GameObject parent;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (parent == null || !parent.active)
            {
                GetComponent<Button>().onClick.Invoke();
            }
        }
    }
}
