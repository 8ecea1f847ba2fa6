/*
 * Placeholder card for an empty slot. It stores a card type, index and callback from SetOnCall and
 * passes the type and index to the callback on each click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;

namespace Party
{
    public class dmPartyEmptyCard : MonoBehaviour, dmPartyCardInterface, IPointerClickHandler
    {
        private Action<CardType, int> call_;
        private CardType card_type_;
        private int card_index_;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Before SetOnCall runs, or if it was given null, a click does nothing.
            if (call_ != null)
            {
                call_(card_type_, card_index_);
            }
        }

        public void SetOnCall(CardType cardType, int cardIndex, Action<CardType, int> call)
        {
            card_type_ = cardType;
            card_index_ = cardIndex;
            call_ = call;
        }
    }
}
