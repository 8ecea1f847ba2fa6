/*
 * Shows a yes/no confirmation whose buttons fire OnClose with true for apply and false for cancel;
 * dmTrainingChara starts training only on true.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Training {
    public class dmTrainingConfirmDialog : MonoBehaviour {
        public Button ApplyButton;
        public Button CancelButton;
        public CloseEvent OnClose = new CloseEvent();
        // Start is called before the first frame update
        void Start() {
            ApplyButton.onClick.AddListener( () => OnClose.Invoke( true ) );
            CancelButton.onClick.AddListener( () => OnClose.Invoke( false ) );
        }
        [Serializable]
        public class CloseEvent : UnityEvent<bool>{}
    }
}
