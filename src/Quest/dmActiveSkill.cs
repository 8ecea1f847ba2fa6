/*
 * Drives an active-skill world object. It aligns its height to the owning character's attack
 * position, plays the attached PlayableDirector once from the start, then destroys itself near the
 * cutscene's end. It is also destroyed if the owner leaves the quest or there is no director.
 * Update does nothing until Setup supplies the quest.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Quest
{
    public class dmActiveSkill : MonoBehaviour
    {
        dmQuest quest;
        int objNo;
        bool play;
        bool initialized;
        PlayableDirector cutscene;

        //*************************************************************************
        public void Setup(dmQuest quest, dmQuestChara chara)
        {
            this.quest = quest;
            this.objNo = chara.objectNo;
        }

        //*************************************************************************
        void Start()
        {
            cutscene = GetComponent<PlayableDirector>();

            play = false;
            initialized = false;

        }

        //*************************************************************************
        void Update()
        {
            if (quest == null)
            {
                return;
            }

            // Height alignment runs once, on the first Update after Setup. Only y changes: it
            // takes the world y of the owner's attack chip, or 0 when the owner is not found.
            if (!initialized)
            {
                initialized = true;

                Debug.Log("ACTIVESKILL WORLD OBJECT INTIALIZED");
                dmQuestChara actor = quest.charaByObjNo(objNo);
                Vector3 pos = transform.position;
                pos.y = actor != null ? quest.map.ChipPos2World(actor.attackPos).y : Vector3.zero.y;
                transform.position = pos;
            }

            if (quest.charaByObjNo(objNo) == null)
            {
                Debug.Log("ACTIVESKILL WORLD OBJECT OWNER LOST...");
                Destroy(gameObject);
                return;
            }

            if (play == false)
            {
                play = true;
                if (cutscene != null)
                {
                    cutscene.initialTime = 0.0f;
                    // Hold keeps the last frame showing instead of looping or resetting, until the
                    // end check below destroys the object.
                    cutscene.extrapolationMode = DirectorWrapMode.Hold;
                    cutscene.Play();

                    Debug.Log("ACTIVESKILL WORLD OBJECT CUTSCENE PLAY");

                }
                else
                {
                    Debug.Log("ACTIVESKILL WORLD OBJECT CUTSCENE NOT FOUND");
                    Destroy(gameObject);
                    return;
                }
            }



            // Finishes one step early. With duration 2.0, time 1.95 and quest.deltaTime 0.1, the
            // sum 2.05 exceeds 2.0, so the object is destroyed before the next step would pass the
            // end.
            if (cutscene.time + quest.deltaTime > cutscene.duration)
            {
                Debug.Log("ACTIVESKILL WORLD OBJECT FINISH");
                Destroy(gameObject);
            }

        }
    }
}
