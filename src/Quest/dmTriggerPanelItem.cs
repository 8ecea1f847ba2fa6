/*
 * A Unity list row that shows one dmTrigger and lets the user mark it as measured for each of
 * eight dmTriggerData.Genre values, reading and writing that state through dmQuest.Instance. Setup
 * stores the trigger, view flag and click callback and activates the object. Update then calls
 * Initialized once, which fills the title, sets each toggle from dmQuest, disables toggles for
 * genres dmTriggerHelper rejects, and paints the background. The toggle handlers do nothing until
 * initialization ends, so the isOn writes made during Initialized never call SetMeasureTrigger. A
 * background click flips the selection and passes the item to the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

using System;

namespace Quest
{
  public class dmTriggerPanelItem : MonoBehaviour
  {
    public Text TitleText;

    public Toggle AllToggle;
    public Toggle SideToggle;
    public Toggle ElemToggle;
    public Toggle PersonToggle;
    public Toggle CharaToggle;
    public Toggle CharaElemToggle;
    public Toggle CharaPersonToggle;
    public Toggle ElemPersonToggle;

    public Button BgImage;

    private dmTrigger trigger_;
    private bool view_;

    /// <summary>
    /// setup_ holds initialization back until Setup has supplied a trigger. initialized_ stops
    /// Initialized from running twice and gates every toggle handler.
    /// </summary>
    private bool setup_;
    private bool initialized_;

    /// <summary>
    /// measure_ becomes true once any genre is found or set as measured, and nothing in this class
    /// clears it except Setup. It only affects the background color.
    /// </summary>
    private bool measure_;
    private bool selected_;

    /// <summary>
    /// The callback given to Setup, invoked on background clicks. It may be null.
    /// </summary>
    private System.Action<dmTriggerPanelItem> call_;

    public dmTrigger trigger { get { return trigger_; } }
    public bool view { get { return view_; } }
    public bool selected { get { return selected_; } }


    /// <summary>
    /// Calling Setup again on the same item clears initialized_, selected_ and measure_, so the
    /// next Update rebuilds the row for the new trigger.
    /// </summary>
    public void Setup(dmTrigger trigger, bool view, System.Action<dmTriggerPanelItem> call)
    {
      trigger_ = trigger;
      view_ = view;
      call_ = call;

      setup_ = true;

      measure_ = false;
      selected_ = false;

      initialized_ = false;

      this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Listeners are added once per component. Any event arriving before Initialized finishes is
    /// ignored by the guards in the handlers.
    /// </summary>
    void Start()
    {
      BgImage.onClick.AddListener(OnBgClick);

      AllToggle.onValueChanged.AddListener(OnChangeAllToggle);
      SideToggle.onValueChanged.AddListener(OnChangeSideToggle);
      ElemToggle.onValueChanged.AddListener(OnChangeElemToggle);
      PersonToggle.onValueChanged.AddListener(OnChangePersonToggle);
      CharaToggle.onValueChanged.AddListener(OnChangeCharaToggle);
      CharaElemToggle.onValueChanged.AddListener(OnChangeCharaElemToggle);
      CharaPersonToggle.onValueChanged.AddListener(OnChangeCharaPersonToggle);
      ElemPersonToggle.onValueChanged.AddListener(OnChangeElemPersonToggle);
    }

    /// <summary>
    /// Polls each frame. The work happens only on the first frame after Setup, because Initialized
    /// sets initialized_.
    /// </summary>
    void Update()
    {
      if (!initialized_ && setup_)
      {
        Initialized();
      }
    }

    private void Initialized()
    {
      // The title is the enum's integer value, a colon, then the helper's text. For example, a
      // trigger whose value is 5 shows "5:" followed by that text.
      TitleText.text = ((int)trigger_).ToString() + ":" + dmTriggerHelper.ToJapanease(trigger_);

      AllToggle.isOn = measureTrigger(dmTriggerData.Genre.All);
      SideToggle.isOn = measureTrigger(dmTriggerData.Genre.Side);
      ElemToggle.isOn = measureTrigger(dmTriggerData.Genre.Element);
      PersonToggle.isOn = measureTrigger(dmTriggerData.Genre.Personality);

      CharaToggle.isOn = measureTrigger(dmTriggerData.Genre.Character);
      CharaElemToggle.isOn = measureTrigger(dmTriggerData.Genre.CharaElement);
      CharaPersonToggle.isOn = measureTrigger(dmTriggerData.Genre.CharaPersonal);

      ElemPersonToggle.isOn = measureTrigger(dmTriggerData.Genre.ElementPersonal);

      // Toggles are only ever switched to non-interactable here. Nothing in this class makes them
      // interactable again.
      if (!dmTriggerHelper.IsEnableMeasureTrigger(trigger, dmTriggerData.Genre.All))
      {
        AllToggle.interactable = false;
      }
      if (!dmTriggerHelper.IsEnableMeasureTrigger(trigger, dmTriggerData.Genre.Side))
      {
        SideToggle.interactable = false;
      }
      if (!dmTriggerHelper.IsEnableMeasureTrigger(trigger, dmTriggerData.Genre.Element))
      {
        ElemToggle.interactable = false;
      }
      if (!dmTriggerHelper.IsEnableMeasureTrigger(trigger, dmTriggerData.Genre.Personality))
      {
        PersonToggle.interactable = false;
      }

      if (!dmTriggerHelper.IsEnableMeasureTrigger(trigger, dmTriggerData.Genre.Character))
      {
        CharaToggle.interactable = false;
      }
      if (!dmTriggerHelper.IsEnableMeasureTrigger(trigger, dmTriggerData.Genre.CharaElement))
      {
        CharaElemToggle.interactable = false;
      }
      if (!dmTriggerHelper.IsEnableMeasureTrigger(trigger, dmTriggerData.Genre.CharaPersonal))
      {
        CharaPersonToggle.interactable = false;
      }

      if (!dmTriggerHelper.IsEnableMeasureTrigger(trigger, dmTriggerData.Genre.ElementPersonal))
      {
        ElemPersonToggle.interactable = false;
      }

      UpdateBgColor();

      initialized_ = true;
    }

    /// <summary>
    /// Colors follow a fixed priority: selected, then view, then measured, then unmeasured. For
    /// example, with selected_ false, view_ false and measure_ true the row is white. Toggling
    /// selection off falls back to whichever lower case applies.
    /// </summary>
    private void UpdateBgColor()
    {
      if (selected_)
      {
        BgImage.image.color = new Color(1.0f, 0.87f, 0.87f);
      }
      else
      {
        if (view_)
        {
          BgImage.image.color = new Color(0.78f, 0.78f, 1f);
        }
        else
        {
          if (measure_)
          {
            BgImage.image.color = new Color(1.0f, 1.0f, 1.0f);
          }
          else
          {
            BgImage.image.color = new Color(0.78f, 0.78f, 0.78f);
          }
        }
      }
    }

    /// <summary>
    /// Queries dmQuest for one genre and latches measure_ when the answer is true.
    /// </summary>
    private bool measureTrigger(dmTriggerData.Genre genre)
    {
      bool r = dmQuest.Instance.IsMeasureTrigger(trigger_, genre);
      if(r)
      {
        measure_ = true;
      }
      return r;
    }

    /// <summary>
    /// A toggle can't be turned off here. When r is false the toggle is forced back on, and Unity
    /// raises onValueChanged(true). That re-enters this handler, which calls SetMeasureTrigger for
    /// All. The other seven handlers follow the same pattern.
    /// </summary>
    private void OnChangeAllToggle(bool r)
    {
      if (!initialized_)
      {
        return;
      }

      if(!r)
      {
        AllToggle.isOn = true;
        return;
      }

      dmQuest.Instance.SetMeasureTrigger(trigger_, dmTriggerData.Genre.All);
      measure_ = true;
      UpdateBgColor();
    }
    /// <summary>
    /// Same guard-and-force-on pattern for the Side genre.
    /// </summary>
    private void OnChangeSideToggle(bool r)
    {
      if (!initialized_)
      {
        return;
      }

      if (!r)
      {
        SideToggle.isOn = true;
        return;
      }

      dmQuest.Instance.SetMeasureTrigger(trigger_, dmTriggerData.Genre.Side);
      measure_ = true;
      UpdateBgColor();
    }
    private void OnChangeElemToggle(bool r)
    {
      if (!initialized_)
      {
        return;
      }

      if (!r)
      {
        ElemToggle.isOn = true;
        return;
      }

      dmQuest.Instance.SetMeasureTrigger(trigger_, dmTriggerData.Genre.Element);
      measure_ = true;
      UpdateBgColor();
    }
    private void OnChangePersonToggle(bool r)
    {
      if (!initialized_)
      {
        return;
      }

      if (!r)
      {
        PersonToggle.isOn = true;
        return;
      }

      dmQuest.Instance.SetMeasureTrigger(trigger_, dmTriggerData.Genre.Personality);
      measure_ = true;
      UpdateBgColor();
    }

    /// <summary>
    /// Same pattern for Character. The other toggles on the row aren't refreshed after dmQuest
    /// changes.
    /// </summary>
    private void OnChangeCharaToggle(bool r)
    {
      if (!initialized_)
      {
        return;
      }

      if (!r)
      {
        CharaToggle.isOn = true;
        return;
      }

      dmQuest.Instance.SetMeasureTrigger(trigger_, dmTriggerData.Genre.Character);
      measure_ = true;
      UpdateBgColor();
    }
    private void OnChangeCharaElemToggle(bool r)
    {
      if (!initialized_)
      {
        return;
      }

      if (!r)
      {
        CharaElemToggle.isOn = true;
        return;
      }

      dmQuest.Instance.SetMeasureTrigger(trigger_, dmTriggerData.Genre.CharaElement);
      measure_ = true;
      UpdateBgColor();
    }
    private void OnChangeCharaPersonToggle(bool r)
    {
      if (!initialized_)
      {
        return;
      }

      if (!r)
      {
        CharaPersonToggle.isOn = true;
        return;
      }

      dmQuest.Instance.SetMeasureTrigger(trigger_, dmTriggerData.Genre.CharaPersonal);
      measure_ = true;
      UpdateBgColor();
    }

    private void OnChangeElemPersonToggle(bool r)
    {
      if (!initialized_)
      {
        return;
      }

      if (!r)
      {
        ElemPersonToggle.isOn = true;
        return;
      }

      dmQuest.Instance.SetMeasureTrigger(trigger_, dmTriggerData.Genre.ElementPersonal);
      measure_ = true;
      UpdateBgColor();
    }

    /// <summary>
    /// The selection is flipped and repainted before the callback runs. The callback therefore sees
    /// the new value and can still override it through SetSelected.
    /// </summary>
    private void OnBgClick()
    {
      selected_ = !selected_;

      UpdateBgColor();

      if (call_ != null)
      {
        call_(this);
      }
    }

    /// <summary>
    /// Changes the selection and repaints it without calling the callback, so the caller can set
    /// selection without a loop back through the callback.
    /// </summary>
    public void SetSelected(bool value)
    {
      selected_ = value;
      UpdateBgColor();
    }

    /// <summary>
    /// Updates the view flag and repaints. It doesn't reset initialization or the toggles.
    /// </summary>
    public void SetView(bool value)
    {
      view_ = value;
      UpdateBgColor();
    }
  }
}
