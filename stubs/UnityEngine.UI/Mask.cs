// Stand-in for Unity's UnityEngine.UI.Mask (uGUI). See README.md.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Masking is drawing: here the component is only there to be found and switched on and off.
    public class Mask : UIBehaviour
    {
    }
}
