// Stand-in of the Unity engine API (UnityEngine.AndroidJavaObject, AndroidJavaClass): not the real engine. There is no Android here: calls do nothing.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
        }

        public void Call(string methodName, params object[] args)
        {
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return default(FieldType);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
