/*
 * Shows one selectable element entry. When its Button is clicked, it hands the element given to
 * Setup to the callback registered through SetOnCall.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Party.EditTool
{
public class CharaAddItem : MonoBehaviour
{
    public Text NameText;

    private dmElementData spec_;
    private Action<dmElementData> call_;

    public void Setup(dmElementData spec)
    {
        // The GameObject takes the element id as its name, and the label reads number, colon,
        // name.
        name = spec.id;
        spec_ = spec;
        NameText.text = spec.no.ToString() + ":" + spec.name;
    }

    public void SetOnCall(Action<dmElementData> call)
    {
        call_ = call;
    }

    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if(call_ != null)
        {
            call_(spec_);
        }
    }
}

} //namespace Party.EditTool
