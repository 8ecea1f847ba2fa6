/*
 * Loads the quest scene's sound effects from asset bundles in the "se/" folder and plays them when
 * quest events happen. The clips are grouped in serializable holders (Ready, Dead, Summon and
 * ActiveSkill), and each holder fills itself through its own Load coroutine. The outer Load runs
 * those loaders in turn and then fetches three standalone clips. Play methods choose a clip by
 * event or element type and hand it to the shared dmSe player. The alert clip is different: it
 * plays through this object's own looping AudioSource, which Start builds from whatever alert
 * holds at that moment.
 */
using UnityEngine;
using System.Collections;

namespace Quest
{
    public class dmQuestSe : MonoBehaviour
    {
        /// <summary>
        /// Static resource entries in the same "se/" folder as the clips below; because they are
        /// static, they can be reached without an instance of this component.
        /// </summary>
        static public dmResourceData Continue = new dmResourceData("se/", "continue.bundle", "continue");
        static public dmResourceData Retired = new dmResourceData("se/", "quest_resign.bundle", "quest_resign");

        public AudioClip tap;
        public AudioClip ng;
        /// <summary>
        /// Not played through dmSe: Start copies this clip into alertSource once, so it must
        /// already be loaded or set in the inspector when Start runs.
        /// </summary>
        public AudioClip alert;
        public AudioClip realtimeEvolve;
        public AudioClip slot_window;

        /// <summary>
        /// Taken from this GameObject in Start; PlayAlert, StopAlert and IsAlertPlaying dereference
        /// it, so they need Start to have run and an AudioSource on the same object.
        /// </summary>
        private AudioSource alertSource;

        /// <summary>
        /// Each group is created along with the component and stays empty until its Load coroutine
        /// runs from the outer Load.
        /// </summary>
        public Ready ready = new Ready();
        public Dead dead = new Dead();
        public Summon summon = new Summon();
        public ActiveSkill activeSkill = new ActiveSkill();

        /// <summary>
        /// Serializable, so the clips can also be assigned in the inspector; Load replaces them
        /// only with clips that actually arrive.
        /// </summary>
        [System.Serializable]
        public class Ready
        {
            public AudioClip ready;
            public AudioClip go;

            /// <summary>
            /// The second request is issued only after the first yield resumes, so the two bundles
            /// are fetched one after the other, never in parallel.
            /// </summary>
            public IEnumerator Load()
            {
                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "quest_ready.bundle", "quest_ready.wav",
                    (clip, r, m) =>
                    {
                        // A null clip leaves the field unchanged, so a failed load keeps any
                        // inspector value; every callback in this file follows the same rule.
                        if (clip != null)
                        {
                            ready = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "quest_start.bundle", "quest_start.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            go = clip;
                        }
                    });
            }

            /// <summary>
            /// Unloads both clips' audio data and drops the references; both fields must be
            /// non-null when this is called. Afterwards PlayReady and PlayGo play nothing until
            /// Load fills the fields again.
            /// </summary>
            public void ClearObject()
            {
                ready.UnloadAudioData();
                ready = null;

                go.UnloadAudioData();
                go = null;
            }
        }

        [System.Serializable]
        public class Dead
        {
            public AudioClip daemon;
            public AudioClip circle;
            public AudioClip gimmick;
            public AudioClip obstract;
            public AudioClip gate;
            public AudioClip other;

            /// <summary>
            /// Loads one death sound per kind of element, and PlayDead picks among them. For
            /// example, obstract plays for Obstacle, gate plays for Gate, and other plays for
            /// Monster and low-grade Enemy.
            /// </summary>
            public IEnumerator Load()
            {
                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "dead_02.bundle", "dead_02.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            daemon = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "break_circle.bundle", "break_circle.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            circle = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "break_gimmick.bundle", "break_gimmick.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            gimmick = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "break_wall.bundle", "break_wall.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            obstract = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "break_satan_door.bundle", "break_satan_door.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            gate = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "dead_01.bundle", "dead_01.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            other = clip;
                        }
                    });
            }
        }

        [System.Serializable]
        public class Summon
        {
            public AudioClip gimmick;
            public AudioClip circle;
            public AudioClip monster;

            /// <summary>
            /// The circle clip serves both Daemon and Circle summons in PlaySummon, so no separate
            /// daemon summon sound is loaded.
            /// </summary>
            public IEnumerator Load()
            {
                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "set_gimmick.bundle", "set_gimmick.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            gimmick = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "set_magiccircle.bundle", "set_magiccircle.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            circle = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "pop_monster.bundle", "pop_monster.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            monster = clip;
                        }
                    });
            }
        }

        [System.Serializable]
        public class ActiveSkill
        {
            public AudioClip ready;
            public AudioClip cutin;

            /// <summary>
            /// Fills cutin first and then ready; the order only decides which bundle is requested
            /// first.
            /// </summary>
            public IEnumerator Load()
            {
                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "activeskill_cutin.bundle", "activeskill_cutin.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            cutin = clip;
                        }
                    });

                yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "skillok.bundle", "skillok.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            ready = clip;
                        }
                    });
            }
        }

        /// <summary>
        /// Yielding each group's IEnumerator inside a Unity coroutine runs it to completion before
        /// the next line, so the four groups load strictly in order, followed by the three
        /// standalone clips. A caller that yields on this coroutine gets every request finished. A
        /// caller that only starts it must not assume any clip exists yet.
        /// </summary>
        public IEnumerator Load()
        {
            yield return this.ready.Load();

            yield return this.dead.Load();

            yield return this.summon.Load();

            yield return this.activeSkill.Load();

            // The countdown clip becomes alert, which Start later turns into the looping clip of
            // alertSource.
            yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "countdown.bundle", "countdown.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            alert = clip;
                        }
                    });

            yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "quest_evolution.bundle", "quest_evolution.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            realtimeEvolve = clip;
                        }
                    });

            yield return dmBundleManager.Get().LoadAsset<AudioClip>(
                    "se/", "unit_window.bundle", "unit_window.wav",
                    (clip, r, m) =>
                    {
                        if (clip != null)
                        {
                            slot_window = clip;
                        }
                    });
        }

        /// <summary>
        /// Skips playback while the clip is still null, for example before Load has reached the
        /// last request.
        /// </summary>
        public void PlaySlotWindow()
        {
            if (this.slot_window != null)
            {
                dmSe.Instance.Play(this.slot_window);
            }
        }

        /// <summary>
        /// Passes the caller's clip straight to dmSe; the caller owns the choice of clip and any
        /// null check.
        /// </summary>
        public void PlayAttack(AudioClip clip)
        {
            dmSe.Instance.Play(clip);
        }

        /// <summary>
        /// Chooses by chara.spec.type. An Enemy uses the daemon clip when isHighGradeEnemy is true
        /// and the generic other clip otherwise. Types that are not listed here play nothing.
        /// </summary>
        public void PlayDead(dmQuestChara chara)
        {
            if (chara.spec.type == dmElementData.ElementType.Circle)
            {
                dmSe.Instance.Play(this.dead.circle);
            }
            else if (chara.spec.type == dmElementData.ElementType.Daemon)
            {
                dmSe.Instance.Play(this.dead.daemon);
            }
            else if (chara.spec.type == dmElementData.ElementType.Enemy)
            {
                dmSe.Instance.Play(chara.isHighGradeEnemy == true ? this.dead.daemon : this.dead.other);
            }
            else if (chara.spec.type == dmElementData.ElementType.Gimmick)
            {
                dmSe.Instance.Play(this.dead.gimmick);
            }
            else if (chara.spec.type == dmElementData.ElementType.Monster)
            {
                dmSe.Instance.Play(this.dead.other);
            }
            else if (chara.spec.type == dmElementData.ElementType.Gate)
            {
                dmSe.Instance.Play(this.dead.gate);
            }
            else if (chara.spec.type == dmElementData.ElementType.Obstacle)
            {
                dmSe.Instance.Play(this.dead.obstract);
            }
        }

        /// <summary>
        /// Daemon and Circle fall through to the same circle clip. Any other type, such as Enemy or
        /// Gate, leaves clip null, and the check below then plays nothing. A listed type whose clip
        /// failed to load is skipped the same way.
        /// </summary>
        public void PlaySummon(dmElementData.ElementType elemtype)
        {
            AudioClip clip = null;

            switch (elemtype)
            {
                case dmElementData.ElementType.Daemon:  // 仲魔生成
                case dmElementData.ElementType.Circle:  // 魔法陣生成
                    clip = this.summon.circle;
                    break;
                case dmElementData.ElementType.Gimmick:  // ギミック生成
                    clip = this.summon.gimmick;
                    break;
                case dmElementData.ElementType.Monster:  // 敵生成
                    clip = this.summon.monster;
                    break;
            }

            if (clip != null)
            {
                dmSe.Instance.Play(clip);
            }
        }

        /// <summary>
        /// Plays nothing after ready.ClearObject has nulled the clip; PlayGo below behaves the same
        /// way.
        /// </summary>
        public void PlayReady()
        {
            if (this.ready.ready != null)
            {
                dmSe.Instance.Play(this.ready.ready);
            }
        }

        public void PlayGo()
        {
            if (this.ready.go != null)
            {
                dmSe.Instance.Play(this.ready.go);
            }
        }

        public void PlayTap()
        {
            dmSe.Instance.PlayTap1();
        }

        public void PlayNg()
        {
        }

        /// <summary>
        /// Uses the looping source, so the alert repeats until StopAlert; calling this again while
        /// it plays starts the clip over.
        /// </summary>
        public void PlayAlert()
        {
            alertSource.Play();
        }

        /// <summary>
        /// Stops only while playing, so calling this on an idle alert does nothing.
        /// </summary>
        public void StopAlert()
        {
            if (this.IsAlertPlaying() == false)
                return;

            alertSource.Stop();
        }

        public bool IsAlertPlaying()
        {
            return alertSource.isPlaying;
        }

        /// <summary>
        /// Returns the AudioSource that dmSe used, so the caller can watch or stop the evolve sound
        /// itself.
        /// </summary>
        public AudioSource PlayRealtimeEvolve()
        {
            return dmSe.Instance.Play(this.realtimeEvolve);
        }

        public void PlayActiveSkillReady()
        {
            dmSe.Instance.Play(this.activeSkill.ready);
        }

        public void PlayActiveSkillCutin()
        {
            dmSe.Instance.Play(this.activeSkill.cutin);
        }

        /// <summary>
        /// Volume is fixed here at 0.4 of dmSe.volume, for example 1.0 gives 0.4 and 0.5 gives 0.2.
        /// Later changes to dmSe.volume or to alert do not reach alertSource.
        /// </summary>
        private void Start()
        {
            alertSource = this.GetComponent<AudioSource>();
            alertSource.loop = true;
            alertSource.volume = dmSe.volume * 0.4f;
            alertSource.clip = this.alert;
        }
    }
}
