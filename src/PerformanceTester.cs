/*
 * Lets UI controls switch groups of scene objects on and off. Toggle flips the active state of
 * every object in one group.
 */
using UnityEngine;

public class PerformanceTester : MonoBehaviour
{
    [SerializeField]
    private GameObject birds = null;
    [SerializeField]
    private GameObject[] particles = null;
    [SerializeField]
    private GameObject[] leafs = null;
    [SerializeField]
    private GameObject[] swings = null;
    [SerializeField]
    private GameObject[] terrain = null;

    private GameObject[][] gameObjects;

    public void Toggle(int num)
    {
        foreach (GameObject g in gameObjects[num])
        {
            g.SetActive(!g.activeSelf);
        }
    }

    private void Start()
    {
        // Group indices are 0 for birds alone, then particles, leafs, swings and terrain. Toggle
        // works only after Start has built this table.
        gameObjects = new GameObject[][] { new GameObject[] { birds }, particles, leafs, swings, terrain };
    }
}
