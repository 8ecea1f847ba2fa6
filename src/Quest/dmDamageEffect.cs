/*
 * Floating damage or heal numbers taken from the quest's pool. Create and CreateHeal pop one, or
 * instantiate one under the HUD canvas if the pool is empty, then call Setup with a world
 * position, a random left or right drift and a colour. The next Update turns that position into
 * screen space and applies the text, and later Updates move the number along a parabola and push
 * it back to the pool once it has dropped far enough.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
    public class dmDamageEffect : MonoBehaviour
    {
        static Color Weak = new Color(1.0f, 0.34117648f, 0.34117648f, 1.0f);
        static Color Drow = Color.white;
        static Color Strong = new Color(0.34117648f, 0.34117648f, 1.0f, 1.0f);
        static Color Heal = new Color(0.4f, 1.0f, 0.6f, 1.0f);

        public enum Vec { Left, Right };

        dmQuest.ObjectPool<dmDamageEffect> pool;

        TextMeshProUGUI damageText;
        RectTransform rectTransform;

        Vector3 pos_;
        Vector3 vec_;
        Vector3 acc_;
        int damage_;
        Color color_;

        float start_;
        /// <summary>
        /// Starts true so a freshly created object does nothing until Setup sets it false. The text
        /// is applied once, on the next Update.
        /// </summary>
        bool initialized_ = true;
        bool update_;

        public static dmDamageEffect Create(dmQuestChara chara, int damage, float coef)
        {
            var o = chara.quest.DamagEeffectPool.Pop();
            // Only newly instantiated objects get the pool assigned. Reused ones already carry it,
            // and Update needs it to return itself.
            if(o == null)
            {
                o = Object.Instantiate(chara.quest.damageNumberPrefab, dmQuest.Instance.hudCanvas.GetComponent<RectTransform>());
                o.pool = chara.quest.DamagEeffectPool;
            }

            o.Setup(chara.transform.position + chara.spec.damageEffectPos, RandVec(), damage, coef);
            return o;
        }
        public static dmDamageEffect CreateHeal(dmQuestChara chara, int heal)
        {
            var o = chara.quest.DamagEeffectPool.Pop();
            if (o == null)
            {
                o = Object.Instantiate(chara.quest.damageNumberPrefab, dmQuest.Instance.hudCanvas.GetComponent<RectTransform>());
                o.pool = chara.quest.DamagEeffectPool;
            }

            o.Setup(chara.transform.position + chara.spec.damageEffectPos, RandVec(), heal, Heal);
            return o;
        }

        private static Color CoefColor(float coef)
        {
            // coef ≥ 1.1 gives Weak and coef ≤ 0.9 gives Strong; anything in between, such as 1.0,
            // gives Drow.
            if (coef >= 1.1f) return Weak;
            if (coef <= 0.9f) return Strong;
            return Drow;
        }

        private static Vec RandVec()
        {
            int r = UnityEngine.Random.Range(0, 2);
            return (Vec)r;
        }


        private static Vector3 FontScaleVector(int damage)
        {
            float scale = FontScale(damage);
            return new Vector3(scale, scale, scale);
        }
        private static float FontScale(int damage)
        {
            // Scale goes up in steps by amount: below 100 → 0.8, 100–999 → 1.0, 1000–4999 → 1.2,
            // 5000 and above → 1.5. For example, 1234 gives 1.2.
            if (damage >= 5000)
            {
                return 1.5f;
            }
            if (damage >= 1000)
            {
                return 1.2f;
            }
            if (damage >= 100)
            {
                return 1.0f;
            }
            return 0.8f;
        }

        private Vector3 vec2vec(Vec vec)
        {
            if (vec == Vec.Left)
            {
                return new Vector3(-50, 200, 0);
            }
            else
            {
                return new Vector3(50, 200, 0);
            }
        }

        public void Setup(Vector3 pos, Vec vec, int damage, float coef)
        {
            Setup(pos, vec, damage, CoefColor(coef));
        }
        public void Setup(Vector3 pos, Vec vec, int damage, Color color)
        {
            damage_ = damage;
            color_ = color;
            pos_ = pos;
            vec_ = vec2vec(vec);
            acc_ = new Vector3(0, -400, 0);
            // Timing starts at Setup rather than at the first Update, so t in Update counts from
            // this moment.
            start_ = Time.time;
            initialized_ = false;
        }

        // Use this for initialization
        void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            damageText = GetComponent<TextMeshProUGUI>();
        }

        // Update is called once per frame
        void Update()
        {
            if(initialized_ == false)
            {
                damageText.text = damage_.ToString();
                damageText.color = color_;
                damageText.transform.transform.localScale = FontScaleVector(damage_);
                // pos_ changes from world to screen coordinates here, once, before any movement is
                // applied.
                pos_ = RectTransformUtility.WorldToScreenPoint(dmQuest.Instance.gameCamera, pos_);
                update_ = true;
                initialized_ = true;
            }
            if(update_)
            {
                float t = Time.time - start_;
                // With vec.y = 200 and acc.y = −400, the offset is n.y = 200t − 200t². It peaks at
                // 50 when t = 0.5, while x drifts ±50 per second.
                Vector3 n = vec_ * t + acc_ * (t * t) / 2;
                rectTransform.position = pos_ + n;

                // n.y passes −20 when t² − t − 0.1 > 0, which is after about 1.09 s, so each
                // number is visible for roughly that long.
                if(n.y < -20)
                {
                    pool.Push(this);
                }
            }
        }
    }
}
