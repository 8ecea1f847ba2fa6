// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (uGUI). See README.md.
// The base of the UI components: the life-cycle messages are protected virtual so that components
// derived from them (ScrollRect, Button, ...) can override them, as in Unity.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
