// Stand-in for the SpriteStudio 5 player's Script_SpriteStudio_ManagerDraw (the draw manager; nothing is drawn here). See README.md.
using UnityEngine;

public class Script_SpriteStudio_ManagerDraw : MonoBehaviour
{
}
