// Stand-in for the SpriteStudio 5 player's Library_SpriteStudio helpers (play-end callback, Utility.Parts,
// Miscellaneousness.Asset). See README.md.
using UnityEngine;

namespace Library_SpriteStudio
{
    /// <summary>Returning false removes the animation object.</summary>
    public delegate bool FunctionCallBackPlayEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl);

    public static class Utility
    {
        public static class Parts
        {
            /// <summary>The animation root on the object or under it; null when there is none.</summary>
            public static Script_SpriteStudio_Root RootGetChild(GameObject GameObjectParent)
            {
                return GameObjectParent == null ? null : GameObjectParent.GetComponentInChildren<Script_SpriteStudio_Root>();
            }
        }
    }
}

namespace Library_SpriteStudio.Miscellaneousness
{
    public static class Asset
    {
        /// <summary>An instance of the prefab as a child of the parent; an existing instance is kept unless a renewal is asked for.</summary>
        public static GameObject PrefabInstantiateChild(GameObject GameObjectParent, GameObject Prefab, GameObject GameObjectOld, bool FlagInstanceUnderControlRenew)
        {
            if (GameObjectOld != null)
            {
                if (!FlagInstanceUnderControlRenew) return GameObjectOld;
                Object.Destroy(GameObjectOld);
            }
            if (Prefab == null) return null;
            var instance = Object.Instantiate(Prefab, GameObjectParent == null ? null : GameObjectParent.transform);
            instance.name = Prefab.name;
            return instance;
        }
    }
}
