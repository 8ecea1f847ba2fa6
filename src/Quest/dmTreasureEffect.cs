/*
 * Shows a reward chest at a world point and then flies a sparkle image to a fixed spot near the
 * top of the screen. Setup places this UI image at that point's screen position, reduces the
 * rewards to their highest rarity and their count, and starts Run. Run plays a chest prefab chosen
 * by rarity, swaps in the sparkle sprite and animates it. Finish then adds the reward count to the
 * quest and destroys this object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Playables;

namespace Quest
{
    [RequireComponent(typeof(RectTransform),typeof(Image))]
    public class dmTreasureEffect : MonoBehaviour
    {
        public float span = 0.5f;
        public AnimationCurve poscurve;
        public AnimationCurve scalecurve;

        private Image image_;
        private dmQuest quest_;
        private Vector3 world_;
        private Vector3 startpos_;
        /// <summary>
        /// A quarter of the screen width across and 95% of the height up, computed when the
        /// component is created; for example, 1280×720 gives (320, 684).
        /// </summary>
        private Vector3 endpos_ = new Vector3(Screen.width / 4, Screen.height - Screen.height * 0.05f);
        private RectTransform transform_;

        public void Setup(dmQuest quest,Vector3 world,IEnumerable<dmRewardData> rewards)
        {
            quest_ = quest;
            world_ = world;
            startpos_ = RectTransformUtility.WorldToScreenPoint(quest.gameCamera, world);
            image_ = this.GetComponent<Image>();
            transform_ = this.GetComponent<RectTransform>();
            transform_.position = startpos_;

            // hayai ends as the highest rarity and mottaini as the reward count. An empty list
            // gives 0 and 0, which selects takarabako_01 and adds 0 in Finish.
            int hayai = 0;
            int mottaini = 0;
            foreach(dmRewardData re in rewards)
            {
                if (re.rarity > hayai)
                    hayai = re.rarity;
                mottaini++;
            }
            // Started on quest rather than on this object, so the coroutine runs under the quest's
            // component.
            quest.StartCoroutine(Run(hayai,mottaini));
        }

        private IEnumerator Run(int rarity,int rewardnum)
        {
            yield return new WaitForSeconds(1.0f);
            var prefab = dmBundleManager.Get().GetPrefab("floor/", "common", GetPrefab(rarity));
            GameObject takarabako = Instantiate(prefab, world_, Quaternion.identity);
            var playable = takarabako.GetComponent<PlayableDirector>();
            // Hold keeps the chest on its last frame while the following wait covers the whole
            // timeline duration.
            playable.Play(playable.playableAsset, DirectorWrapMode.Hold);
            yield return new WaitForSeconds((float)playable.duration);

            // When the sparkle texture is missing, Finish runs at once and the chest instance is
            // left in the scene.
            if (!CreateKirakira())
            {
                Finish(rewardnum);
                yield break;
            }
            yield return null;
            Destroy(takarabako);
            takarabako = null;
            float start = Time.time;
            float now = start;
            float end = start + span;
            Vector3 vec = endpos_ - startpos_;
            do
            {
                now = Time.time;
                // With span 0.5, a point 0.25 s in gives ratio 0.5, so the image sits halfway
                // along vec. The do-while always runs at least one frame, and the assignment after
                // the loop snaps the image exactly onto endpos_.
                float ratio = (now - start) / span;
                float posratio = poscurve.Evaluate(ratio);
                float scale = scalecurve.Evaluate(ratio);
                transform_.position = startpos_ + vec  * ratio;
                transform_.localScale = new Vector3(scale, scale, scale);

                yield return null;
            } while (now < end);
            transform_.position = endpos_;
            yield return null;
            Finish(rewardnum);
        }

        private string GetPrefab(int rarity)
        {
            
            // Rarity 5 or 6 picks takarabako_04, 4 picks _03 and 3 picks _02; any other value,
            // including 0 from an empty list, picks _01.
            switch (rarity)
            {
                case 5:
                case 6:
                    return "takarabako_04";
                case 4:
                    return "takarabako_03";
                case 3:
                    return "takarabako_02";
                default:
                    return "takarabako_01";    
            }
        }

        private bool CreateKirakira()
        {
            // Recomputes the start point from the camera at this moment, because the chest
            // animation ran since Setup.
            startpos_ = RectTransformUtility.WorldToScreenPoint(quest_.gameCamera, world_);
            transform_.position = startpos_;

            var req = dmBundleManager.Get().GetBundle("effect/", "common");
            Texture2D texture = req.LoadAsset<Texture2D>("default_4.png");
            if (texture != null)
            {
                Sprite spr = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                // A white color clears any tint, so the sprite shows in its own colors.
                image_.color = new Color(1f, 1f, 1f);
                image_.sprite = spr;
                return true;
            }

            return false;

        }

        /// <summary>
        /// Reports the count before destroying this object, so the quest receives it even though
        /// this component is gone afterwards.
        /// </summary>
        private void Finish(int rewardnum)
        {
            quest_.AddAcquireCount(rewardnum);
            Destroy(this.gameObject);
        }
    }
}
