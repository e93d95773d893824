using System;
using UnityEngine.UIElements;

/// <summary>
/// Message and confirm boxes, shown with Dialog_Normal. A button closes the box, then calls its
/// callback.
/// </summary>
public static class Toast
{
    public static void ShowDialog(string text1, string text2, bool doubleButton = false, Action yesCallback = null, Action noCallback = null)
    {
        Dialog_Normal.Show(text1, text2, doubleButton ? "取消" : null, "确定",
            CloseThen(noCallback), CloseThen(yesCallback));
    }

    public static void ShowDialog2(string title, string content, string btnText, Action callback)
    {
        Dialog_Normal.Show(title, content, null, btnText, null, CloseThen(callback));
    }

    private static EventCallback<ClickEvent> CloseThen(Action callback)
    {
        return evt =>
        {
            evt.StopPropagation();
            Dialog_Normal.Close();
            callback?.Invoke();
        };
    }
}
