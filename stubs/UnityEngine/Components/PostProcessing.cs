// Stand-in of the Post Processing Stack v2 API (UnityEngine.Rendering.PostProcessing.PostProcessLayer, PostProcessVolume): not the real package. They only keep `enabled`.
namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessLayer : MonoBehaviour
    {
    }

    public class PostProcessVolume : MonoBehaviour
    {
    }
}
