/*
 * On Awake, sets the loop flag of every ParticleSystem under each direct child, inactive ones
 * included, to LoopControler; systems on this object itself are left unchanged.
 */
using UnityEngine;

public class Switch_ParticleLoop_OnOff : MonoBehaviour
{
    public bool LoopControler = true;

    void Awake()
    {
        loopEffectControl(LoopControler);
    }
    void loopEffectControl(bool setLoop)
    {
        foreach (Transform child in transform)
        {
            ParticleSystem[] childrenParticle = child.GetComponentsInChildren<ParticleSystem>(true);
            foreach (ParticleSystem childP in childrenParticle)
            {
                childP.loop = setLoop;
            }
        }
    }
}
