/*
 * Holds references to a level button's check marker, gem objects and title text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButton : MonoBehaviour
{
	public GameObject check;
	public GameObject[] gems;
	public Text title;
	void Start(){}
	void Update () {}
}
