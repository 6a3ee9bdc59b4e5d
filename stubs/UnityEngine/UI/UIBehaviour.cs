// Stand-in of UnityEngine.EventSystems.UIBehaviour: the base of Unity's UI components.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
