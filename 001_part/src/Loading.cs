/*
 * Show opens the overlay under Root_Dialogs through UIManager and passes a View.Info carrying the
 * text and the cancel action. Close shuts the overlay through the same VIEW path. View reads that
 * Info again on each Show. A cancel click closes the overlay before running onCancel.
 * OnTriggerEvent changes the text or the button only while the view is displayed.
 */
using System;
using UnityEngine.UIElements;

/// <summary>
/// The modal loading overlay with its text and an optional cancel button. While it is open, the
/// "UIBaseEvent" channel can change its text (LoadingTextUpdate) and show or hide the cancel button
/// (LoadingBtnSH).
/// </summary>
public static class Loading
{
    public const string VIEW = "UI/Uxml/Loading";

    public static void Show(string text = "", Action onCancel = null)
    {
        MBSingleton<UIManager>.Instance.ShowUI(VIEW, UIName.GetAttchView("Root_Dialogs"), 1,
            new View.Info { text = text, onCancel = onCancel }, false, true);
    }

    public static void Close()
    {
        MBSingleton<UIManager>.Instance.CloseUI(VIEW);
    }

    /// <summary>
    /// The overlay's view: LoadingText and LoadingCancel.
    /// </summary>
    public class View : UIBase
    {
        public class Info
        {
            public string text;
            public Action onCancel;
        }

        private Info info;
        private Label text;
        private VisualElement cancel;

        public override bool Load()
        {
            if (!base.Load()) { return false; }
            text = SelfView.Q<Label>("LoadingText");
            cancel = SelfView.Q<VisualElement>("LoadingCancel");
            cancel.RegisterCallback<ClickEvent>(evt =>
            {
                evt.StopPropagation();
                // The overlay closes before the caller's cancel action runs.
                Close();
                info.onCancel?.Invoke();
            });
            return true;
        }

        public override void Show(object param)
        {
            base.Show(param);
            info = (Info)param;
            // Text passed to Show is localized, while text from LoadingTextUpdate is shown as
            // given.
            text.text = UILocalization.GetLocalText(info.text);
            cancel.style.display = info.onCancel != null ? DisplayStyle.Flex : DisplayStyle.None;
        }

        protected override void OnTriggerEvent(object[] param)
        {
            // Events that arrive while the overlay is hidden are ignored.
            if (SelfView.resolvedStyle.display == DisplayStyle.None)
            {
                return;
            }
            // param[0] is the event type and param[1] is its value: a string for LoadingTextUpdate
            // and a bool for LoadingBtnSH. Other types change nothing.
            switch ((UIBaseEventType)param[0])
            {
                case UIBaseEventType.LoadingTextUpdate:
                    text.text = (string)param[1];
                    break;
                case UIBaseEventType.LoadingBtnSH:
                    // LoadingBtnSH can show the button even when no onCancel was given, and a
                    // click then only closes the overlay.
                    cancel.style.display = (bool)param[1] ? DisplayStyle.Flex : DisplayStyle.None;
                    break;
            }
        }
    }
}
