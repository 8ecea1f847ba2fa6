// Stand-in for the SpriteStudio 5 player's Script_SpriteStudio_Root. Nothing is drawn: AnimationPlay records the
// request, and an animation played a number of times ends on the next player-loop step, where FunctionPlayEnd is
// called (false from it removes the animation object, as the player does). See README.md.
using System.Collections.Generic;
using UnityEngine;

public class Script_SpriteStudio_Root : MonoBehaviour
{
    public enum PlayStyle
    {
        NO_CHANGE = -1,
    }

    public Script_SpriteStudio_ManagerDraw InstanceManagerDraw;
    public GameObject InstanceGameObjectControl;
    public Library_SpriteStudio.FunctionCallBackPlayEnd FunctionPlayEnd;
    public bool FlagAnimationStopInitial;
    public float TimePerFrame = 1.0f / 30.0f;
    public float TimeRange;

    int indexAnimation;
    int timesPlay = 1;
    bool playing;
    readonly Dictionary<int, Texture2D> textures = new Dictionary<int, Texture2D>();
    readonly Dictionary<int, bool> hidden = new Dictionary<int, bool>();

    /// <summary>-1 keeps the current animation and count; a count of 0 loops without end.</summary>
    public bool AnimationPlay(int IndexAnimation = -1, int TimesPlay = -1, int FrameInitial = -1, float RateTime = 0.0f,
        PlayStyle KindStylePlay = PlayStyle.NO_CHANGE, string LabelStart = "", int FrameOffsetStart = int.MinValue,
        string LabelEnd = "", int FrameOffsetEnd = int.MaxValue)
    {
        if (IndexAnimation >= 0) indexAnimation = IndexAnimation;
        if (TimesPlay >= 0) timesPlay = TimesPlay;
        playing = true;
        return true;
    }

    public void AnimationStop()
    {
        playing = false;
    }

    public void HideSetForce(int IDParts, bool FlagSwitch, bool FlagSetChild = false)
    {
        hidden[IDParts] = FlagSwitch;
    }

    public bool TextureChangeTableMaterial(int Index, Texture2D DataTexture)
    {
        textures[Index] = DataTexture;
        return true;
    }

    void Update()
    {
        if (!playing || timesPlay == 0) return;
        playing = false;
        if (FunctionPlayEnd != null && !FunctionPlayEnd(this, InstanceGameObjectControl))
        {
            Destroy(InstanceGameObjectControl != null ? InstanceGameObjectControl : gameObject);
        }
    }
}
