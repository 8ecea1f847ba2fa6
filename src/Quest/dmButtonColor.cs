/*
 * Shared static button colours: two tints, a grey for the disabled look and plain white.
 */
using UnityEngine;

namespace Quest
{
    public class dmButtonColor
    {
        public static Color Green = new Color32(127, 244, 254,255);
        public static Color Red = new Color32(254, 88, 88, 255);
        public static Color Grayout = new Color(0.5f, 0.5f, 0.5f);
        public static Color NotGrayout = new Color32(255, 255, 255,255);

    }
}
