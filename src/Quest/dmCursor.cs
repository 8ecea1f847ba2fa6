/*
 * Colours a cursor's material and, while signaled is true, pulses its alpha every frame around the
 * base colour set through color.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Quest
{
    public class dmCursor : MonoBehaviour
    {
        public bool signaled;

        public Color color
        {
            set
            {
                SetBaseColor(value);
            }
            get
            {
                return colorbase;
            }
        }
        void SetBaseColor(Color color)
        {
            // The material is copied only while signaled is false; while signaled is true, only
            // colorbase changes and Update applies it on the next frame.
            if (signaled == false)
            {
                //はじめてカーソルの色を採用する時は
                render = GetComponent<Renderer>();
                //マテリアルを複製する(ほかのカーソルに影響がでるため)
                render.material = new Material(render.material);
                //カーソルの色をセットしなおす
                render.material.color = color;
            }
            colorbase = color;
        }
        public void DeleteSelf()
        {
            if (gameObject)
            {
                Object.Destroy(gameObject);
            }
        }

        private Color colorbase;
        private Renderer render;
        // Use this for initialization
        void Start()
        {
            render = GetComponent<Renderer>();
            colorbase = render.material.color;
        }

        // Update is called once per frame
        void Update()
        {
            if (signaled == false)
            {
                //何もしない
                return;
            }

            Color color = colorbase;



            // Makes a triangle wave with a 2-second period for alpha: a = time mod 2, rising
            // 0.3→1.0 over the first second and falling 1.0→0.3 over the second. For example, t =
            // 3.5 gives a = 1.5, then 0.5, so alpha = 1 − 0.35 = 0.65.
            float a = Time.time - Mathf.FloorToInt(Time.time / 2) * 2;
            if (a > 1.0f)
            {
                a--;
                a = 1.0f - a * 0.7f;
            }
            else
            {
                a = 0.3f + a * 0.7f;
            }
            color.a = a;
            render.material.color = color;
        }
    }
}
