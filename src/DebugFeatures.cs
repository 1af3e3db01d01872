using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Analytics;

#if UNITY_IOS
#endif

public class DebugFeatures : MonoBehaviour {



}
